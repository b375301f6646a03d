/*
 * Code-behind for a notes view that asks the JobInfoViewModel in DataContext to update its latest
 * notes after each committed edit.
 */
using Dorririo.ViewModels;
using System.Windows.Controls;
using Calteto.UI.Tools;

namespace DorriRio.Jobs;

public partial class JobNotesView : UserControl
{
    public JobNotesView()
    {
        InitializeComponent();
    }

    private void EditView_EditCommited(object? sender, EditCommittedEventArgs args)
    {
        if (DataContext is JobInfoViewModel vm)
        {
            vm.UpdateLatestNotes();
        }
    }
}
