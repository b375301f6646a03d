/*
 * Declares a document wrapper that holds attachment view models and a selected one. Its operations
 * create, add from the clipboard, remove and refresh attachments, and reach the underlying
 * attachments document.
 */
using Cards.Communication;
using Cards.Documents;
using Cards.Micro;
using Cards.SQL;

using Microsoft.Extensions.Configuration;

using Newtonsoft.Json;

using DorriRio.Tasks.Clocktower;

using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;

using Telerik.Licensing;

using Calteto.Repository;

namespace DorriRio.Tasks
{
    public interface IHaveAttachmentsVM : IDocumentWrapper
    {
        void AttachmentsRefreshView();
        AttachmentVM? SelectedAttachment { get; set; }
        DocumentSet<AttachmentVM> Attachments { get; }
        void AddAttachmentFromClipboard();

        IHaveAttachments GetAttachmentDoc();
        void NewAttachment();
        void RemoveAttachment(AttachmentVM avm);
    }
}
