/*
 * Runs a contract PDF import from the UI. ContractPdfImport stops overlapping runs and passes a
 * picked file path to a caller-supplied import. ContractPdfImportWorkflow performs that import: it
 * tries AI extraction and, if that fails, recovers a single newly saved server contract or creates
 * a blank one. It then stores the contract, attaches the PDF and uploads it. Extraction and upload
 * failures are collected in the result with a user message instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cards.Documents;
using Calteto.Repository;

namespace Dorririo.UI.Jobs;

public sealed class ContractPdfImport
{
    /// <summary>
    /// Zero when idle and one while a run is active; it is only changed through Interlocked calls.
    /// </summary>
    private int _running;

    public async Task RunAsync(
        Func<Func<Task>, Task> dispatch,
        Func<string?> choosePdf,
        Func<string, Task> import,
        Func<Exception, Task> reportError)
    {
        // Atomically claims the run, so a call made while another is active returns at once
        // without picking, importing or reporting.
        if (Interlocked.CompareExchange(ref _running, 1, 0) != 0) return;

        try
        {
            // Picking and importing run through the supplied dispatch delegate; any exception that
            // reaches here, including import failures, goes to reportError.
            await dispatch(async () =>
            {
                string? path;
                try
                {
                    path = choosePdf();
                }
                catch (Exception e) when (AttachmentPick.IsUserCancel(e))
                {
                    return; // user cancelled the picker
                }

                // A null path means nothing was chosen, so import is skipped.
                if (path is not null) await import(path);
            });
        }
        catch (Exception e)
        {
            await reportError(e);
        }
        finally
        {
            // Released in finally so a failed run never leaves the guard stuck at one.
            Interlocked.Exchange(ref _running, 0);
        }
    }
}

public sealed record ContractPdfImportResult(
    jobChangeOrder Contract,
    string? Message,
    IReadOnlyList<Exception> Errors);

/// <summary>
/// Orchestrates contract PDF import at the UI seam (AI extraction → optional
/// reload when extraction fails → persist → attach → upload) so the
/// fallback/failure paths can be tested without Blazor or a live store.
/// </summary>
public static class ContractPdfImportWorkflow
{
    public static async Task<ContractPdfImportResult> ImportAsync(
        string jobId,
        string jobNumber,
        byte[] pdf,
        string fileName,
        Func<Task<jobChangeOrder?>> extract,
        Func<jobChangeOrder, bool, jobChangeOrder> store,
        Func<Attachment, Task> upload,
        IReadOnlyCollection<string> existingContractIds,
        Func<Task<IReadOnlyCollection<jobChangeOrder>>> reloadContracts)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(jobId);
        if (pdf.Length == 0)
            throw new ArgumentException("The selected PDF is empty.", nameof(pdf));

        var errors = new List<Exception>();
        jobChangeOrder? extracted = null;

        try
        {
            // A null result becomes an exception so it is recorded in errors like any other
            // extraction failure, leaving extracted null.
            extracted = await extract()
                ?? throw new InvalidOperationException(
                    "Contract PDF extraction returned no contract. Check the ExtractJobChangeOrderFromContract response and FunctionApp diagnostics.");
        }
        catch (Exception e)
        {
            errors.Add(e);
        }

        var recovered = false;
        if (extracted is null)
        {
            // Keeps reloaded contracts for this job whose Id is non-blank and not in
            // existingContractIds, then removes duplicate Ids; for example, existing {A} and
            // reloaded {A, B, B} leave only B, which is recovered.
            var recoveredContracts = (await reloadContracts())
                .Where(contract => contract.jobId == jobId &&
                                   !String.IsNullOrWhiteSpace(contract.Id) &&
                                   !existingContractIds.Contains(contract.Id!))
                .DistinctBy(contract => contract.Id)
                .ToArray();

            // errors[0] always exists here, because extracted is null only after a caught
            // exception.
            if (recoveredContracts.Length > 1)
                throw new InvalidOperationException(
                    "Contract extraction response failed and multiple new server contracts were found. Review the Contracts grid before retrying; no fallback row was added.",
                    errors[0]);

            extracted = recoveredContracts.SingleOrDefault();
            recovered = extracted is not null;
        }

        // True only when neither extraction nor recovery produced a contract; the new row gets
        // today's date and a fresh Id.
        var isNew = extracted is null;
        var contract = extracted ?? new jobChangeOrder
        {
            JobNumber = jobNumber,
            Date = DateTime.Today
        };

        if (isNew) contract.SetNewId();
        contract.jobId = jobId;
        // store is told whether the row is new, and the attachment is added to the instance it
        // returns.
        var stored = store(contract, isNew);

        var attachment = new Attachment
        {
            AttachmentType = AttachmentType.File,
            Data = pdf,
            Description = String.IsNullOrWhiteSpace(fileName) ? "contract.pdf" : Path.GetFileName(fileName)
        };
        ((IHaveAttachments)stored).AddAttachment(attachment);

        string? message = isNew
            ? "AI extraction failed. A contract row was added with the PDF attached; enter the contract details manually."
            : recovered
                ? "The extraction response failed, but the saved server contract was recovered. Review its details."
                : null;

        try
        {
            await upload(attachment);
        }
        catch (Exception e)
        {
            // After a failed upload, the attachment is detached from the stored contract and the
            // message is rebuilt with the same extraction or recovery prefix.
            stored.Attachments.Remove(attachment);
            errors.Add(e);
            message = (isNew ? "AI extraction failed. " : recovered ? "The saved server contract was recovered. " : "") +
                      "PDF upload failed. The contract row was kept, but the failed attachment was removed to avoid saving a broken link. Keep the original file and add it again.";
        }

        return new ContractPdfImportResult(stored, message, errors);
    }
}
