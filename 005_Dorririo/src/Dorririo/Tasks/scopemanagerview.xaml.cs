/*
 * Code-behind for the scope manager view that hands edit, expand and drop events to the view model
 * in DataContext. The edit and expand handlers act only when DataContext is a
 * ScopeManagerViewModelBase and the item has the expected type; otherwise the event is ignored.
 * Double-click and edit-ended handlers test for TaskManagerViewModelBase and TaskItem instead.
 */
using Cards.Documents;
using DorriRio.Controls;
using System.Windows.Controls;
using Calteto.UI.Tools;
using Calteto.UI.Tools.BaseControls;

namespace DorriRio.Tasks
{
    public partial class ScopeManagerView : BaseUserControl, IAttachmentView
    {
        public ScopeManagerView()
        {
            InitializeComponent();
        }

        public void ItemEditEnded(object sender, EventArgs args)
        {
            if (this.DataContext is TaskManagerViewModelBase model)
            {
            }
        }
        private void BidList_ItemDoubleClick(object sender, ItemDoubleClickEventArgs ad)
        {
            if (DataContext is TaskManagerViewModelBase)
            {
                if (ad.Item is TaskItem job)
                {
                }
            }
        }
        private void Bid_ItemDoubleClick(object sender, RowDoubleClickEventArgs ad)
        {
            if (this.DataContext is TaskManagerViewModelBase)
            {
                if (ad.Item is TaskItem doc)
                {
                }
            }
        }

        private void EditView_RequestEditItem(object obj)
        {
            // Editing depends on ScopeManagerViewModelBase, not on the TaskManagerViewModelBase
            // type tested by the double-click handlers, so the data context must derive from it
            // for the editor to open.
            if (this.DataContext is ScopeManagerViewModelBase model)
            {
                if (obj is WorkScopeVM item)
                {
                    model.OpenEditor(item);
                }
            }
        }

        private void ChildItemExpanded(object obj)
        {
            if (this.DataContext is ScopeManagerViewModelBase model)
            {
                if (obj is IHaveAttachmentsVM item)
                {
                    // Any IHaveAttachmentsVM can request its attachments here, not only a
                    // WorkScopeVM.
                    model.LoadAttachmentsAsync(item);
                }
            }
        }

        private void RowDropped(object sender, RowDropEventArgs e)
        {
            // DropAttach receives the raw RowDropEventArgs, and this control does not filter what
            // was dropped.
            this.DropAttach(e);
        }
    }
}
