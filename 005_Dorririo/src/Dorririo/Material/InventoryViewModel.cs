/*
 * Edits inventory pieces that belong to the repository and listens for server updates on the
 * "Inventory" group. The Find properties feed a MaterialQueryParameters query to InventoryService.
 * The pieces found are stored in the repository, and the one ObservableCollection is refilled in
 * place, so bindings to CurrentInventoryItems never need a property change. NewInventory adds a
 * new piece to both the repository and that collection. RegisterForUpdates joins the sync group
 * and DeleteRegistrations leaves it, and the view model drops its cache and repository when it
 * closes.
 */
using Cards.Services;
using DynamicData.Binding;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cards.Documents;
using Cards;
using Calteto.Repository;
using DynamicData;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace DorriRio.Material
{
    public class InventoryViewModel : CardsSyncViewModelBase
    {
        /// <summary>
        /// Set by RegisterForUpdates. It stays null until the group has been joined.
        /// </summary>
        private GroupSync inventoryUpdates;
        public override Boolean ReleasesCacheOnClose => true;
        public override Boolean DropsRepositoryOnClose => true;

        String _type;
        String _size;
        String _grade;
        String _job;
        String _heat;
        String _ponumber;
        /// <summary>
        /// Starts false here, though ClearSearchParameters sets it back to true.
        /// </summary>
        bool   _findActive;
        DateRange _date;


        public InventoryViewModel(ILocator loc) : base(loc)
        {

        }

        /// <summary>
        /// The same instance always backs CurrentInventoryItems. Searches clear it and refill it
        /// rather than replace it.
        /// </summary>
        ObservableCollection<inventory> _inventory = new();

        public override String DisplayName => "Inventory";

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
        /// A null or empty selection leaves the clipboard unchanged.
        /// </summary>
        public void CopyParts(IEnumerable<inventory> parts)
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
            get { return _date;}
            set { Set( ref _date, value); }
        }

        public void ClearSearchParameters()
        {
            FindType = null;
            FindSize = null;
            FindGrade = null;
            FindJob = null;
            FindHeat = null;
            FindPO = null;
            Date = null;
            FindActive = true;
        }

        /// <summary>
        /// The piece is marked new and handed to the repository's StoreNew, then added to the
        /// visible list so the grid shows it right away.
        /// </summary>
        public void NewInventory()
        {
            var i = new inventory();

            i.SetAsNew();
            Repository.StoreNew(i);
            _inventory.Add(i);
        }

        /// <summary>
        /// Lists the inventory found by type, size, grade, job, heat, PO and date, as the Inventory
        /// page (008 InventoryViewModel) searches it; the pieces are the repository's, so Save
        /// writes their edits.
        /// </summary>
        public void FindInventory() => Busy(FindInventoryAsync);

        /// <summary>
        /// The Find properties map onto the query: FindPO goes to Number and FindActive goes to
        /// Pinned. A null Find value is passed through unchanged.
        /// </summary>
        async Task FindInventoryAsync()
        {
            var found = await Locator.Current.Resolve<InventoryService>().FindInventory(new MaterialQueryParameters
            {
                MaterialType = FindType,
                MaterialSize = FindSize,
                MaterialGrade = FindGrade,
                Job = FindJob,
                HeatNumber = FindHeat,
                Number = FindPO,
                Pinned = FindActive,
                Date = Date
            });
            // Clears the list first so a search replaces the results rather than adding to them.
            // Null entries returned by StoreItems are filtered out.
            _inventory.Clear();
            _inventory.AddRange(Repository.StoreItems(found).Where(i => i is not null));
        }

        /// <summary>Opens the purchase order of the selected piece.</summary>
        public void GoToPo()
        {
            // Uses only the first selected piece and does nothing when none is selected. The route
            // is built from the piece's PO number.
            if (EditViewSelected<inventory>().FirstOrDefault() is { } piece)
                Locator.Current.Resolve<Dorririo.ViewModels.Abstractions.INavigationService>().NavigateTo($"/po/{piece.number}");
        }

        public ObservableCollection<inventory> CurrentInventoryItems
        {
            get { return _inventory; }
        }

        /// <summary>
        /// Leaves the group only if RegisterForUpdates created it, so an early close with no
        /// registration skips LeaveGroup.
        /// </summary>
        protected override async Task DeleteRegistrations()
        {
            if (inventoryUpdates != null)
                await LeaveGroup(inventoryUpdates);
        }

        protected override async Task RegisterForUpdates()
        {
            // IncludeCompanyId is set on the group, and the group is kept so DeleteRegistrations
            // can leave the same one.
            inventoryUpdates = new GroupSync { GroupName = "Inventory", IncludeCompanyId = true };
            await JoinGroup(inventoryUpdates);
        }
    }
}
