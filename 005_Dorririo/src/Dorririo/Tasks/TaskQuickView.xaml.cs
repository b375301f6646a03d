/*
 * Code-behind for a task quick view that passes button clicks and child-item expansion to a
 * TaskTabViewModel taken from its DataContext; each handler does nothing when the DataContext is
 * another type.
 */
using System.Windows;

namespace DorriRio.Tasks;

public partial class TaskQuickView : Calteto.UI.Tools.EditListView.IEditRowChildContent
{
    public bool ShowAsPopup { get; set; } = true;
    public TaskQuickView()
    {
        InitializeComponent();
    }
    public void ItemEditEnded(object sender, EventArgs args)
    {
        var x = this.DataContext as TaskTabViewModel;
    }
    void ChildItemExpanded(object obj)
    {
        // Attachments load only for an expanded item that implements IHaveAttachmentsVM; other
        // items are ignored.
        if (this.DataContext is TaskTabViewModel vm)
            if (obj is Cards.Documents.IHaveAttachmentsVM at)
                vm.LoadAttachmentsAsync(at);
    }
    private void NewTask_Click(object sender, RoutedEventArgs e)
    {
        if (this.DataContext is TaskTabViewModel vm)
            vm.NewTask();
    }
    private void DeleteTask_Click(object sender, RoutedEventArgs e)
    {
        if (this.DataContext is TaskTabViewModel vm)
            vm.DeleteTask();
    }
}
