/*
 * Shows every notification as the same modal message box, captioned "Dorririo" with an OK button
 * and an information icon. Success, error, info and warning therefore look alike.
 */
using Dorririo.ViewModels.Abstractions;

namespace DorriRio.Services
{
    public sealed class WpfUiNotifier : IUiNotifier
    {
        public void Success(string message) => Show(message);
        public void Error(string message) => Show(message);
        public void Info(string message) => Show(message);
        public void Warning(string message) => Show(message);

        static void Show(string message)
        {
            System.Windows.MessageBox.Show(
                message,
                "Dorririo",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Information);
        }
    }
}
