/*
 * Lets users browse and edit mtype records. Construction loads every type through MSizeService
 * into the Repository, and the grid binds to mtypes, a DocumentSet from the same Repository
 * created on first read. New adds an mtype with a fresh id and opens it for editing in the view's
 * grid, Delete removes each selected type, and CopyId puts the selected type's Id on the
 * clipboard.
 */
using Cards.Documents;
using Cards.Services;
using DorriRio.Controls;
using System.Collections.ObjectModel;
using System.Windows;

using Calteto.Repository;

namespace DorriRio
{
    public class MaterialTypesViewModel : CardsViewModelBase
    {
        string _msizeFilter;
        string _mtypeFilter;
        readonly MSizeService logic;
        DocumentSet<mtype> _mtypes;

        public MaterialTypesViewModel(MSizeService service, ILocator loc)
            : base(loc)
        {
            logic = service;
            this.SetDisplayName("Material Types");
            Busy(LoadTypes);
        }

        private async Task LoadTypes()
        {
            var types = await logic.LoadMTypes();
            Repository.StoreItems(types);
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

        public ReadOnlyObservableCollection<mtype> mtypes
        {
            get
            {
                return _mtypes ??= Repository.DocumentSet<mtype>();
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

        /// <summary>
        /// Does nothing unless the selection is an mtype.
        /// </summary>
        public void CopyId()
        {
            if (SelectedItem is mtype record)
                Clipboard.SetText(record.Id.ToString());
        }

        public void Delete()
        {
            foreach (var type in GetSelected<mtype>())
                Repository.Delete(type);
        }

        public void FilterMSizes()
        {
            Busy(FilterMSizesAsync);
        }

        /// <summary>
        /// Reloads the full type list through LoadMTypes, which takes no filter arguments, and
        /// stores it in the Repository again.
        /// </summary>
        public async Task FilterMSizesAsync()
        {
            var types = await logic.LoadMTypes();
            Repository.StoreItems(types);
        }

        public void New()
        {
            var um = new mtype();
            um.SetNewId();
            Repository.StoreNew(um);
            ActivateGrid(um);
        }

        /// <summary>
        /// Starts editing the given item in the first open MaterialTypesView's grid; with no open
        /// view or a null item, it does nothing.
        /// </summary>
        void ActivateGrid(object item = null)
        {
            var view = GetViews<MaterialTypesView>().FirstOrDefault();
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
