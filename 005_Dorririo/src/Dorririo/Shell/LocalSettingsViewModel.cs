using DorriRio.Blazor;
using DorriRio.Services;
using CommunityToolkit.Mvvm.Messaging;
using System.Windows.Forms;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Shell
{
    public class LocalSettingsViewModel : CardsViewModelBase
    {
        public LocalSettingsViewModel(LocalSettingsService service, ILocator loc) : base(loc)
        {
            _service = service;
            // Loaded once for the current user at construction. Later edits change this same
            // object in place.
            _settings = _service.Load(User());
            SetDisplayName("Settings");
        }
        private LocalSettingsService? _service;
        private LocalSettings? _settings;
        public LocalSettings? Settings
        {
            get  => _settings; 
        // no setter needed since we are not replacing the settings object; we are just modifying it.     
        }

        // Device-local Blazor-hybrid switch.
        public bool IsBlazorHybridEnabled
        {
            // Read from a static on each get; this class raises no change notification for it.
            get => BlazorHybridFeatures.OptionalPagesEnabled;
        }
        public void OpenFolder()
        {
            var dlg = new FolderBrowserDialog();
            var response = dlg.ShowDialog();
            // Only an OK result changes the folder. Cancelling keeps the previous location.
            if (response == DialogResult.OK)
            {
                Settings.SearchFolderLocation = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// Saving runs before the base close whatever the value of success, so a failed close still
        /// keeps edits.
        /// </summary>
        protected override void CloseNow(bool success = true)
        {
            SaveLocalSettings(); // we want to make sure the settings are saved if you close the window.
            base.CloseNow(success);
        }

        private void SaveLocalSettings()
        {
            _service.Save();
        }
    }
}
