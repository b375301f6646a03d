/*
 * Runs purchase-order item searches and shows the results as a sorted live list. FindPoItems hands
 * FindAsync to SingleBusy, and FindAsync queries POService with the shared Parameters object,
 * which is the only input the query reads. Each search builds a new DynamicData source list, drops
 * the previous subscription and republishes POItems. CopyParts puts selected items on the internal
 * clipboard as IMaterial, and GoToPo loads the selected item's purchase order into a PoViewModel
 * and opens it in a tab through the caller passed to the constructor.
 */
using Cards.Documents;
using Cards.Services;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using Cards;
using Cards.Material;
using Calteto.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData;
using Calteto.Tools;

namespace DorriRio.Material
{
    public class FindPOItemsViewModel : CardsViewModelBase
    {
        String _type;
        String _size;
        String _grade;
        String _job;
        String _heat;

        Cards.Services.POService _service;
        private ReadOnlyObservableCollection<poitem> _items;
        String _ponumber;

        DateRange _date;
        private SourceList<poitem> itemsSource;
        private IDisposable itemsSourceSubsrciption;
        MaterialQueryParameters _parameters = new MaterialQueryParameters();

        /// <summary>
        /// The caller is kept in the base class's _caller. GoToPo needs it to open the
        /// purchase-order tab.
        /// </summary>
        public FindPOItemsViewModel(POService service, TMessenger caller, ILocator loc) : base(loc)
        {
            _caller = caller;
            _service = service;
        }

        public override String DisplayName => "Find PO Items";

        public String FindType
        {
            get { return _type; }
            set
            {
                Set(ref _type, value);
            }
        }

        public String FindSize
        {
            get { return _size; }
            set
            {
                Set(ref _size, value);
            }
        }

        /// <summary>
        /// A null or empty selection copies nothing, so the clipboard keeps what it held.
        /// </summary>
        public void CopyParts(IEnumerable<poitem> parts)
        {
            if (parts != null && parts.Any())
            {
                Locator.Current.Resolve<InternalClipboardService>().Copy<IMaterial>(parts);
            }
        }

        public String FindGrade
        {
            get { return _grade; }
            set
            {
                Set(ref _grade, value);
            }
        }

        public String FindJob
        {
            get { return _job; }
            set
            {
                Set(ref _job, value);
            }
        }

        public String FindHeat
        {
            get { return _heat; }
            set
            {
                Set(ref _heat, value);
            }
        }

        public String FindPO
        {
            get { return _ponumber; }
            set
            {
                Set(ref _ponumber, value);
            }
        }

        bool _findActive = true;
        public bool FindActive
        {
            get { return _findActive; }
            set
            {
                Set(ref _findActive, value);
            }
        }

        public DateRange Date
        {
            get { return _date; }
            set { Set(ref _date, value); }
        }

        /// <summary>
        /// Resets the query object and every Find field together. FindActive goes back to true, the
        /// same value its field starts with.
        /// </summary>
        public void ClearSearchParameters()
        {
            _parameters.ClearParameters();

            FindType = null;
            FindSize = null;
            FindGrade = null;
            FindJob = null;
            FindHeat = null;
            FindPO = null;
            Date = null;
            FindActive = true;
        }

        public void FindPoItems()
        {
            // findTask is passed by reference, so SingleBusy can read and replace the stored task.
            SingleBusy(FindAsync, ref findTask);
        }

        public MaterialQueryParameters Parameters
        {
            get { return _parameters; }
            set { Set(ref _parameters, value); }
        }

        /// <summary>
        /// Starts as an already completed task, so the first search finds no earlier task still
        /// pending.
        /// </summary>
        Task findTask = Task.CompletedTask;
        private async Task FindAsync()
        {
            var findits = await _service.FindPoItems(_parameters);

            // Disposing the old subscription stops the previous list from binding before the new
            // one takes its place.
            if (itemsSourceSubsrciption != null)
                itemsSourceSubsrciption.Dispose();

            itemsSource = new SourceList<poitem>();
            itemsSource.AddRange(findits);

            // Sorts by PO number in descending order with the comparer. Bind fills a read-only
            // collection that stays in step while this subscription lives, and when a change set
            // holds more than 25 changes it is applied as a reset.
            itemsSourceSubsrciption = itemsSource.Connect()
            .Sort(NaturalSortExpressionComparer<poitem>.Descending(i => i.number))
            .Bind(out var data, 25)
            .Subscribe();

            POItems = data;
        }

        public ReadOnlyObservableCollection<poitem> POItems
        {
            get { return _items; }
            set { Set(ref _items, value); }
        }

        /// <summary>
        /// Does nothing unless the selection is a poitem. Without a caller, the PO is loaded but no
        /// tab opens.
        /// </summary>
        public void GoToPo()
        {
            var poitem = SelectedItem as poitem;

            if (poitem != null)
            {
                long num = poitem.number;
                var pvm = Locator.Current.Resolve<PoViewModel>();
                pvm.LoadPO(num);
                var caller = _caller;

                if (caller != null)
                    DorriRio.Blazor.PurchaseOrderHybridTab.Open(pvm, caller, Locator);
            }
        }
    }
}
