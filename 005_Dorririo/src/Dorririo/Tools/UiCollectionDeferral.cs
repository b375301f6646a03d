/*
 * On the UI thread, queues work on the WPF dispatcher at DataBind priority instead of running it
 * immediately; otherwise, including when there is no Application, runs it at once.
 */
using System.Windows;
using System.Windows.Threading;

namespace DorriRio.Tools;
public static class UiCollectionDeferral
{
    public static void Schedule(Action work)
    {
        ArgumentNullException.ThrowIfNull(work);

        Dispatcher? dispatcher = Application.Current?.Dispatcher;
        if (dispatcher != null && dispatcher.CheckAccess())
        {
            _ = dispatcher.BeginInvoke(work, DispatcherPriority.DataBind);
            return;
        }

        work();
    }
}
