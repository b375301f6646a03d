/*
 * A window that closes along with the program's main window and records that it has closed, so
 * callers can tell a closed child from an open one.
 */
namespace DorriRio.Attachments
{
    using System.Windows;

    public class CardsChildWindow : Window
    {
        public CardsChildWindow()
        {
            var w = Dorririo.ThisAppInfo.MainWindow;
            if (w == null)
                return;
            w.Closed += MainWindow_Closed;
        }

        private void MainWindow_Closed(object? sender, System.EventArgs e)
        {
            Close();
        }

        public bool IsClosed { get; private set; }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            IsClosed = true;
        }
    }
}
