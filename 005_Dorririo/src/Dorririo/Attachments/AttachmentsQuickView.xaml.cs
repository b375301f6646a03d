/*
 * A user control that lists the attachments of its data context, an IHaveAttachmentsVM, with
 * buttons to add one new or from the clipboard. It also shows an undo bar for the last removed
 * attachment and a hint when the list is empty. Double-clicking an attachment, or the new-window
 * button, raises the bubbling QuickViewAttachment routed event carrying an AttachmentVM for an
 * ancestor to open. The empty hint is recomputed after each action that can change the count, and
 * a new data context clears any pending undo.
 */
namespace DorriRio.Attachments
{
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Cards.Documents;
    using Calteto.UI.Tools;

    public partial class AttachmentsQuickView : UserControl, IAttachmentUndoHost
    {
        public AttachmentsQuickView()
        {
            InitializeComponent();
            DataContextChanged += (_, _) =>
            {
                // A pending undo belongs to the previous attachment list, so it is dropped.
                _undo = null;
                UndoBar.Visibility = Visibility.Collapsed;
                RefreshEmpty();
            };
            // Also on load, for a data context already set when the control loads.
            Loaded += (_, _) => RefreshEmpty();
        }

        private AttachmentVM? _undo;

        public void OfferUndo(AttachmentVM attachment)
        {
            // Only the latest removal is kept, so a second removal replaces the first offer.
            _undo = attachment;
            UndoText.Text = $"Removed {attachment.Description ?? "attachment"}.";
            UndoBar.Visibility = Visibility.Visible;
            RefreshEmpty();
        }

        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            // Restores only while the data context has attachments; the bar closes either way.
            if (_undo is not null && DataContext is IHaveAttachmentsVM ha)
                AttachmentUndo.Restore(ha, _undo);
            _undo = null;
            UndoBar.Visibility = Visibility.Collapsed;
            RefreshEmpty();
        }

        private void RefreshEmpty()
        {
            // A missing data context, one of another type, or a null list all count as zero.
            int count = (DataContext as IHaveAttachmentsVM)?.GetAttachmentDoc().Attachments?.Count ?? 0;
            EmptyHint.Visibility = count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public event AttachmentQuickHandler QuickViewAttachment
        {
            add { AddHandler(QuickViewAttachmentEvent, value); }
            remove { RemoveHandler(QuickViewAttachmentEvent, value); }
        }

        public static readonly RoutedEvent QuickViewAttachmentEvent = EventManager.RegisterRoutedEvent(
            nameof(QuickViewAttachment), RoutingStrategy.Bubble, typeof(AttachmentQuickHandler), typeof(AttachmentsQuickView));

        private void Attachment_DoubleClick(object sender, MouseButtonEventArgs e) => RaiseAttachmentQuickViewEvent(sender);

        private void RaiseAttachmentQuickViewEvent(object sender)
        {
            // Takes an element bound to an AttachmentVM or an Attachment, or an AttachmentVM
            // itself; any other sender raises nothing.
            if (sender is FrameworkElement { DataContext: AttachmentVM vm })
                RaiseAttachmentQuickViewEvent(vm);
            else if (sender is FrameworkElement { DataContext: Attachment a })
                RaiseAttachmentQuickViewEvent(a);
            else if (sender is AttachmentVM vm2)
                RaiseAttachmentQuickViewEvent(vm2);
        }

        private void RaiseAttachmentQuickViewEvent(Attachment a)
        {
            // A raw attachment needs a locator, taken from the nearest CardsViewModelBase data
            // context; without one, no event is raised.
            var vm = VisualTreeEX.FindLogicalDataContext<CardsViewModelBase>(this);
            if (vm is not null)
            {
                var aqe = new AttachmentQuickArgs(a, vm.Locator);
                aqe.RoutedEvent = QuickViewAttachmentEvent;
                RaiseEvent(aqe);
            }
        }

        private void RaiseAttachmentQuickViewEvent(AttachmentVM vm)
        {
            var aqe = new AttachmentQuickArgs(vm);
            aqe.RoutedEvent = QuickViewAttachmentEvent;
            RaiseEvent(aqe);
        }

        private void NewAttachment_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is IHaveAttachmentsVM ha)
                ha.NewAttachment();
            RefreshEmpty();
        }

        private void AddAttachemnt_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is IHaveAttachmentsVM ha)
                ha.AddAttachmentFromClipboard();
            RefreshEmpty();
        }

        private void NewWindow_Click(object sender, RoutedEventArgs e)
        {
            RaiseAttachmentQuickViewEvent(sender);
        }
    }

    public delegate void AttachmentQuickHandler(object sender, AttachmentQuickArgs args);

    public class AttachmentQuickArgs : RoutedEventArgs
    {
        public AttachmentQuickArgs(AttachmentVM a)
        {
            Attachment = a;
        }

        public AttachmentQuickArgs(Attachment a, Calteto.Repository.ILocator loc)
        {
            Attachment = new AttachmentVM(a, loc);
        }

        public AttachmentVM Attachment { get; init; }
    }
}
