using System;
using System.Collections.Generic;
using Calteto.Documents;
using Cards.Documents;

namespace DorriRio.Services
{
    /// <summary>
    /// This computer's settings for one user: the search folder, the main font size, the quick
    /// search filters and, per hybrid feature key, whether the Blazor page is used.
    /// LocalSettingsService loads and saves it.
    /// </summary>
    public class LocalSettings : PropertyChangedBase, ISearchFolderLocation, ISearchSettings
    {
        private string _searchFolderLocation = string.Empty;
        private double _mainFontSize = Dorririo.UI.Hosting.DesktopFontScale.Default;
        private bool _searchJobs = true;
        private bool _searchBids = true;
        private bool _searchScopes = true;
        private bool _searchPOs = true;
        private bool _searchShippers = true;
        private bool _searchWOs = true;

        public string SearchFolderLocation
        {
            get => _searchFolderLocation;
            set => Set(ref _searchFolderLocation, value);
        }

        public double MainFontSize
        {
            get => _mainFontSize;
            set => Set(ref _mainFontSize, value);
        }

        public bool SearchJobs { get => _searchJobs; set => Set(ref _searchJobs, value); }

        public bool SearchBids { get => _searchBids; set => Set(ref _searchBids, value); }

        public bool SearchScopes { get => _searchScopes; set => Set(ref _searchScopes, value); }

        public bool SearchPOs { get => _searchPOs; set => Set(ref _searchPOs, value); }

        public bool SearchShippers { get => _searchShippers; set => Set(ref _searchShippers, value); }

        public bool SearchWOs { get => _searchWOs; set => Set(ref _searchWOs, value); }

        public void SearchNone()
        {
            SearchJobs = false;
            SearchBids = false;
            SearchScopes = false;
            SearchPOs = false;
            SearchShippers = false;
            SearchWOs = false;
        }

        private Dictionary<string, bool> _useBlazor = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Feature keys (ignoring case) for which the user chose the Blazor page; a dictionary read
        /// from the settings file keeps ignoring case.
        /// </summary>
        public Dictionary<string, bool> UseBlazor
        {
            get => _useBlazor;
            set => _useBlazor = new(value ?? new(), StringComparer.OrdinalIgnoreCase);
        }

        public bool GetUseBlazor(string featureKey) =>
            UseBlazor.TryGetValue(featureKey, out var use) && use;

        public void SetUseBlazor(string featureKey, bool value)
        {
            UseBlazor[featureKey] = value;
            RaisePropertyChanged(nameof(UseBlazor));
        }
    }
}
