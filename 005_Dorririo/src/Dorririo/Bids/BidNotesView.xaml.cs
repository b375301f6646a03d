/*
 * Code-behind that relays note edits and new-note requests to the BidsViewModel in DataContext,
 * then opens each new note in the notes editor.
 */
using Cards.Documents;
using System.Windows.Controls;

namespace DorriRio.Bids
{
    public partial class BidNotesView : UserControl
    {
        public BidNotesView()
        {
            InitializeComponent();
        }

        private void EditView_EditCommited(object sender, Calteto.UI.Tools.EditCommittedEventArgs args)
        {
            // The cast gives null when DataContext isn't a BidsViewModel, so the handler then does
            // nothing.
            var viewModel = DataContext as BidsViewModel;
            viewModel?.UpdateLatestNotes();
        }

        private void NewNote(object sender, System.Windows.RoutedEventArgs e)
        {
            var viewModel = DataContext as BidsViewModel;
            if (viewModel is not null)
            {
                bidNote note = viewModel.NewNote();
                // The note comes from the view model first, so the editor shows an item it already
                // holds.
                notesEditView.ActivateItem(note, "Notes");
            }
        }
    }
}
