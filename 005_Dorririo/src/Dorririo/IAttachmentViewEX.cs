/*
 * Turns data dropped onto a row that holds attachments into attachments and saves each one through
 * that row's locator. Saves are not awaited, so failures are reported to the error service, if one
 * exists, instead of the caller.
 */
using Cards.Documents;
using System.Windows;
using Calteto.Repository;
using Calteto.UI.Tools;

namespace DorriRio;

public static class IAttachmentViewEX
{
    public static void DropAttach(this IAttachmentView v, RowDropEventArgs e)
    {
        if (e.Target is IHaveAttachmentsVM d)
        {
            if (e.Item is IDataObject obj)
            {
                var attachs = obj.ConvertToAttachments(d.Locator);
                foreach (var att in attachs)
                {
                    // The continuation runs only when the save faults, and it sends the base
                    // exception rather than the aggregate wrapper.
                    d.SaveNewAttachment(att, d.Locator).ContinueWith(
                        t => d.Locator.ErrorService()?.SendAsync(t.Exception!.GetBaseException()),
                        TaskContinuationOptions.OnlyOnFaulted);
                }
            }
        }
    }
}
