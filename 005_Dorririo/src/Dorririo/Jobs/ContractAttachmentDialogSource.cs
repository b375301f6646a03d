/*
 * Adapts one change-order view model to the attachments dialog. Dispatch runs most operations on
 * the application dispatcher. OpenFileAsync invokes the dispatcher itself to return a bool. Each
 * operation acts on the view model or on its attachment document, and most end by refreshing the
 * view model's attachment view. The class raises no PropertyChanged of its own: subscriptions pass
 * straight through to the view model's event.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Linq;

using Cards.Documents;
using Cards.Services;

using MudBlazor;

using Dorririo.UI.Components.Attachments;

using DorriRio.Tasks;

using Calteto.Repository;

namespace DorriRio.Jobs;

/// <summary>
/// Describes one job change order's attached files to the attachments dialog.
/// All work is dispatched to the UI thread.
/// </summary>
public sealed class ContractAttachmentDialogSource : IAttachmentDialogSource, INotifyPropertyChanged
{
   public ContractAttachmentDialogSource(jobChangeOrderVM item) => _item = item;

   private readonly jobChangeOrderVM _item;

   /// <summary>
   /// Example: CONumber "12" with Description "Extra wall" gives "12 · Extra wall"; a blank or
   /// whitespace number gives the description alone.
   /// </summary>
   public string Description => string.IsNullOrWhiteSpace(_item.CONumber)
      ? _item.Description
      : $"{_item.CONumber} · {_item.Description}";

   /// <summary>
   /// Evaluated on every access, so each use calls GetAttachmentDoc again.
   /// </summary>
   public IHaveAttachments Document => _item.GetAttachmentDoc();
   public Calteto.Repository.ILocator Locator => _item.Locator;
   public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged
   {
      add => _item.PropertyChanged += value;
      remove => _item.PropertyChanged -= value;
   }

   public Task LoadAttachmentsAsync() =>
      Dispatch(async () =>
      {
         var service = Locator.Resolve<IAttachmentService>();
         // When no attachment service resolves, loading is skipped but the view is still
         // refreshed.
         if (service != null) await service.LoadAttachments(Document);
         _item.AttachmentsRefreshView();
      });

   public Task AddFileAsync() => Dispatch(() =>
   {
      // The change order's own NewAttachment (011) has no file picker: the desktop's attachment code adds it.
      _item.AddNewAttachment();
      return Task.CompletedTask;
   });

   public Task PasteFileAsync() => Dispatch(() =>
   {
      var clipboard = Locator.Resolve<ISystemClipboardService>();
      // A file the app cannot attach is reported and nothing is added.
      if (!clipboard.ReportRejectedClipboardFile(Locator)) _item.AddNewAttachment(clipboard.GetAttachment());
      return Task.CompletedTask;
   });

   public Task<bool> OpenFileAsync(Attachment attachment) =>
      Application.Current.Dispatcher.InvokeAsync(async () =>
      {
         // Matches through Attachment's == operator; an attachment not in the list yields false
         // rather than an error.
         var item = _item.Attachments.FirstOrDefault(file => file == attachment);
         if (item == null) return false;
         await new AttachmentVM(item, Locator).ShowInNewWindow();
         return true;
      }).Task.Unwrap();

   public Task AddSavedAttachmentAsync(Attachment attachment) => Dispatch(() =>
   {
      Document.AddAttachment(attachment);
      _item.AttachmentsRefreshView();
      return Task.CompletedTask;
   });

   public Task RemoveSavedAttachmentAsync(Attachment attachment) => Dispatch(() =>
   {
      var item = _item.Attachments.FirstOrDefault(file => file == attachment);
      // Removal goes through a fresh AttachmentVM wrapper, and unlike adding, no explicit view
      // refresh follows.
      if (item != null) _item.RemoveAttachment(new AttachmentVM(item, Locator));
      return Task.CompletedTask;
   });

   public Task ApplyChangesAsync(AttachmentDraft draft) => Dispatch(() =>
   {
      draft.Apply(Document);
      _item.AttachmentsRefreshView();
      return Task.CompletedTask;
   });

   private static Task Dispatch(Func<Task> callback) =>
      Application.Current.Dispatcher.InvokeAsync(callback).Task.Unwrap();
}
