using System.Windows;
using System.Windows.Controls;
using DorriRio.Jobs;

namespace DorriRio
{
    /// <summary>
    /// Edits a customer or vendor (the DataContext is its prospect editor): its names and its
    /// contacts, with a search for another prospect above them unless SearchVisible is off.
    /// </summary>
    public partial class ContactCommunicationEditor : UserControl
    {
        public static readonly DependencyProperty SearchVisibleProperty =
            DependencyProperty.Register(nameof(SearchVisible), typeof(bool), typeof(ContactCommunicationEditor),
                new PropertyMetadata(true, (d, e) => ((ContactCommunicationEditor)d).searchPanel.Visibility =
                    (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public ContactCommunicationEditor()
        {
            InitializeComponent();
        }

        public bool SearchVisible
        {
            get => (bool)GetValue(SearchVisibleProperty);
            set => SetValue(SearchVisibleProperty, value);
        }

        private void AddContact_Click(object sender, RoutedEventArgs e) =>
            (DataContext as ProspectEditorViewModelBase)?.AddContact();

        private void RemoveContact_Click(object sender, RoutedEventArgs e) =>
            (DataContext as ProspectEditorViewModelBase)?.RemoveContact();
    }
}
