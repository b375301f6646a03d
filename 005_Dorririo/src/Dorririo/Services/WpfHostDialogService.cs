using System.Threading.Tasks;
using System.Windows;
using Calteto.Repository;
using Dorririo.ViewModels.Abstractions;
using DorriRio.Shell;

namespace DorriRio.Services
{
    /// <summary>The dialog port of the shared view models, shown with the desktop's own dialogs.</summary>
    public class WpfHostDialogService : IHostDialogService
    {
        private readonly ILocator _loc;

        public WpfHostDialogService(ILocator loc)
        {
            _loc = loc;
        }

        public async Task<bool> ConfirmAsync(string title, string message) =>
            await Application.Current.Dispatcher.InvokeAsync(() => DialogService.Ask(message, _loc, title));

        /// <summary>
        /// Shows the view model given as the parameters, or a new one from the locator, in a dialog;
        /// returns it when the user confirms, otherwise null.
        /// </summary>
        public async Task<T> ShowAsync<T>(object parameters = null) where T : class
        {
            var vm = parameters as T ?? _loc.Current.Resolve<T>();
            var ok = await await Application.Current.Dispatcher.InvokeAsync(() => DialogViewModel.ShowAsync(vm, _loc));
            return ok ? vm : null;
        }
    }
}
