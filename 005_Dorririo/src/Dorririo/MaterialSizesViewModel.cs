/*
 * Lets users browse and edit msize records. Construction starts a cache load, and a filter search
 * asks the cache for sizes matching the type and size text and stores them in the Repository. The
 * grid binds to msizes, a DocumentSet read from that same Repository and created on first access.
 * New, Delete and CopyId act on records through the Repository or the current selection.
 */
using Cards.Documents;
using Cards.Services;
using DorriRio.Controls;
using System.Collections.ObjectModel;
using System.Windows;
using Calteto.Repository;

namespace DorriRio
{
    public class MaterialSizesViewModel : CardsViewModelBase
    {
        string _msizeFilter;
        string _mtypeFilter;
        readonly IMTypeMSizeCache cache;
        DocumentSet<msize> _msizes;

        public MaterialSizesViewModel(IMTypeMSizeCache service, ILocator loc)
            : base(loc)
        {
            cache = service;
            this.SetDisplayName("Material Sizes");
            Busy(LoadAll);
        }

        /// <summary>
        /// Items already in the msize cache are copied into the Repository only when
        /// FunctionalTestMode is on; otherwise waiting for the cache is the whole load.
        /// </summary>
        private async Task LoadAll()
        {
            await cache.Loading();
            if (!FunctionalTestMode.IsEnabled)
                return;

            var cached = Locator.Cache<msize>().AllItems();
            if (cached.Count > 0)
                Repository.StoreItems(cached);
        }

        public string MSizeFilter
        {
            get
            {
                return _msizeFilter;
            }
            set
            {
                Set(ref _msizeFilter, value);
            }
        }

        public ReadOnlyObservableCollection<msize> msizes
        {
            get
            {
                return _msizes ??= Repository.DocumentSet<msize>();
            }
        }

        public string MTypeFilter
        {
            get
            {
                return _mtypeFilter;
            }
            set
            {
                Set(ref _mtypeFilter, value);
            }
        }

        public void CopyId()
        {
            if (SelectedItem is msize record)
                Clipboard.SetText(record.Id.ToString());
        }

        public void Delete()
        {
            foreach (var size in GetSelected<msize>())
                Repository.Delete(size);
        }

        public void FilterMSizes()
        {
            Busy(FilterMSizesAsync);
        }

        public async Task FilterMSizesAsync()
        {
            // Null filters are sent as empty strings.
            var sizes = await cache.FindMSizes(MTypeFilter ?? string.Empty, MSizeFilter ?? string.Empty);
            Repository.StoreItems(sizes);
        }

        public void New()
        {
            var um = new msize();
            um.SetNewId();
            Repository.StoreNew(um);
            ActivateGrid(um);
        }


        /// <summary>
        /// Starts editing the given item in the grid of the first open MaterialSizesView; with no
        /// view or a null item, nothing happens.
        /// </summary>
        void ActivateGrid(object item = null)
        {
            var view = GetViews<MaterialSizesView>().FirstOrDefault();
            if (view is not null)
            {
                var grid = view.dgMtypes;
                if (item != null)
                    grid.BeginEdit(item);
            }
            return;
        }
    }
}
