using System;
using System.Windows.Controls;
using Cards.Documents;
using Cards.Services;
using Calteto.Repository;
using Calteto.UI.Tools;

namespace DorriRio.Jobs;

/// <summary>
/// View for a job's contracts. Recalculates the job price after edits and
/// handles files dropped onto the list.
/// </summary>
public partial class JobContractsView : UserControl
{
    public JobContractsView()
    {
        InitializeComponent();
    }

    private void List_EditCommited(object sender, EditCommittedEventArgs args)
    {
        // Only recalculates when a job is loaded; edits without one change nothing.
        if (DataContext is JobInfoViewModel vm && vm.Job is { } job)
        {
            job.RecalcJobPrice();
        }
    }

    /// <summary>
    /// Null when the DataContext does not supply a locator, which makes attaching a no-op.
    /// </summary>
    private ILocator Locator => (DataContext as IHaveLocator)?.Locator;

    private void ProcessRowDrop(object sender, RowDropEventArgs e)
    {
        ProcessDroppedData(e.Item as System.Windows.IDataObject, e.Target as IHaveAttachments);
    }

    private void ProcessViewDrop(object sender, RowDropEventArgs e)
    {
        // A drop on empty list space attaches to the selected contract, which may be null.
        var target = (DataContext as JobInfoViewModel)?.SelectedContract as IHaveAttachments;
        ProcessDroppedData(e.Item as System.Windows.IDataObject, target);
    }

    private void ProcessDroppedData(System.Windows.IDataObject obj, IHaveAttachments attachmentTarget)
    {
        if (obj is null) return;

        // A dropped PDF file is imported as a change order. Anything else
        // falls through to the generic attachment flow.
        if (TryGetContractPdfPath(obj, out var pdfPath, out var pdfFileName) &&
            DataContext is JobInfoViewModel jobVm)
        {
            // Deferred so the drop event finishes before the import runs on the UI thread.
            Dispatcher.BeginInvoke(new Action(() =>
                jobVm.ImportChangeOrderFromContractPdf(pdfPath, pdfFileName)));
            // A PDF that is imported is not also attached. Without a JobInfoViewModel it falls
            // through to attaching.
            return;
        }

        AttachDroppedFile(obj, attachmentTarget);
    }

    private void AttachDroppedFile(System.Windows.IDataObject obj, IHaveAttachments target)
    {
        // Drops with no target or no locator are ignored without notice.
        if (target is null || Locator is null) return;

        Attachment attachment = obj.ConvertToAttachment(Locator);
        if (attachment is null) return;

        var service = Locator.Resolve<IAttachmentService>();
        if (service is null) return;

        service.SaveNewAttachment(target, attachment).ContinueWith(
            t => Locator.ErrorService()?.SendAsync(t.Exception!.GetBaseException()),
            TaskContinuationOptions.OnlyOnFaulted);
    }

    /// <summary>
    /// If <paramref name="obj"/> holds a dropped file whose first entry is an
    /// existing file with a .pdf extension (case-insensitive), returns its path
    /// and file name.
    /// </summary>
    internal static bool TryGetContractPdfPath(System.Windows.IDataObject obj, out string path, out string fileName)
    {
        // On a false return, path may still hold the first dropped entry, so check the result
        // before using it.
        path = string.Empty;
        fileName = null;

        if (!obj.GetDataPresent(System.Windows.DataFormats.FileDrop)) return false;
        if (obj.GetData(System.Windows.DataFormats.FileDrop) is not string[] files || files.Length == 0) return false;

        // Only the first dropped file is checked; further files are ignored.
        path = files[0];
        if (string.IsNullOrWhiteSpace(path)) return false;
        if (!path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)) return false;
        if (!System.IO.File.Exists(path)) return false;

        fileName = System.IO.Path.GetFileName(path);
        return true;
    }
}
