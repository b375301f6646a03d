/*
 * Code-behind for a user control that forwards editor, expand and drop events to a
 * ScopeManagerViewModelBase held in DataContext. Each handler pattern-matches both the data
 * context and the event's item, and if either has another type the event is ignored. Editing opens
 * the scope editor, expanding a child loads its attachments, and dropping a row hands the event
 * args to DropAttach.
 */
using Cards.Documents;
using DorriRio.Controls;
using System.Windows.Controls;
using Calteto.UI.Tools;

namespace DorriRio.Tasks
{
    public partial class MyScopeManagerView : UserControl, IAttachmentView
    {
        public MyScopeManagerView()
        {
            InitializeComponent();
        }

        public void ItemEditEnded(object sender, EventArgs args)
        {
        }
        private void BidList_ItemDoubleClick(object sender, ItemDoubleClickEventArgs ad)
        {
            if (DataContext is ScopeManagerViewModelBase)
            {
                if (ad.Item is WorkScopeVM scope)
                {
                }
            }
        }
        private void Bid_ItemDoubleClick(object sender, RowDoubleClickEventArgs ad)
        {
            if (this.DataContext is ScopeManagerViewModelBase)
            {
                if (ad.Item is WorkScopeVM bid)
                {
                }
            }
        }

        private void EditView_RequestEditItem(object obj)
        {
            if (this.DataContext is ScopeManagerViewModelBase model)
            {
                if (obj is WorkScopeVM item)
                {
                    // Only WorkScopeVM items reach OpenEditor; other item types sent by the edit
                    // view are dropped.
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
                    model.LoadAttachmentsAsync(item);
                }
            }
        }

        private void RowDropped(object sender, RowDropEventArgs e)
        {
            this.DropAttach(e);
        }
    }

}
