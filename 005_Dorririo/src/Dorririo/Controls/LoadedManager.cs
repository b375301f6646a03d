/*
 * Declares a class with a private handler matching the WPF RoutedEventHandler signature.
 */
using System.Windows;
using Cards.Micro;

namespace DorriRio.Controls {
    public class LoadedManager {
        void Loaded(object sender, RoutedEventArgs e) {
        }
    }
}
