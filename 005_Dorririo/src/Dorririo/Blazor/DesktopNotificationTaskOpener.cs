/*
 * Opens a notification's task in a new desktop tab. On the WPF dispatcher, it resolves a
 * NotificationTaskViewModel and shows the task in it. It then wraps that view model in a
 * HybridFeatureHostViewModel configured for the "tasks" feature and sends an OpenTabMessage
 * through the resolved messenger.
 */
using System;
using DorriRio.Tasks;
using Cards.Documents;
using System.Threading.Tasks;
using System.Windows;
using Dorririo.UI.Services;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Blazor;

/// <summary>
/// Opens notification destinations through the shared desktop task host.
/// </summary>
public sealed class DesktopNotificationTaskOpener : INotificationTaskOpener
{
    private ILocator _locator = null!;

    public DesktopNotificationTaskOpener(ILocator locator)
    {
        _locator = locator;
    }

    public async Task OpenAsync(TaskItem task)
    {
        // Resolving and tab opening all run on the UI thread; a missing view model or host throws
        // from inside this callback.
        await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            NotificationTaskViewModel vm = _locator.Current.Resolve<NotificationTaskViewModel>()
                ?? throw new InvalidOperationException("The task screen is not available.");
            vm.ShowTask(task);
            HybridFeatureHostViewModel host = _locator.Current.Resolve<HybridFeatureHostViewModel>()
                ?? throw new InvalidOperationException("The task host is not available.");
            host.Configure("tasks", vm, true);
            _locator.Current.Resolve<TMessenger>().Send(new OpenTabMessage(host));
        });
    }
}
