/*
 * Imports job billings from JSON source data. SetupProperties links each billing field to a source
 * key, and TryAutoMatchProperties guesses those keys from column names. ConvertItemsAsync builds
 * one billing per invoice and resolves its job. ImportItemsAsync sends each billing to the import
 * service and publishes one result per billing.
 */
using System.Collections;
using System.Text;
using System.Text.Json;
using Cards.Documents;
using Cards.Documents.Tools;
using Cards.Services;
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Jobs;

public class ImportBillingViewModel : BaseImportViewModel<jobBilling>
{
    ImportBillingService _billings;
    JobFunctionService _service;
    List<ImportResult> _results;

    public ImportBillingViewModel(JobFunctionService service, ImportBillingService import, Calteto.Repository.ILocator loc) : base(loc)
    {
        _billings = import;
        _service = service;
        SetupProperties();
    }
    private void SetupProperties()
    {
        // The third argument of each entry is its auto-match term. Only the Job entry carries a
        // setter, and it stores JobNo.parse(v).JobString instead of the raw text.
        _properties = new PropertyMappingInfo<jobBilling>[]
        { new PropertyMappingInfo<jobBilling, string>
            ("Job", nameof(jobBilling.jobNumber),"job", (b, v) =>
        {
            b.jobNumber = JobNo.parse(v).JobString;
        }),

      new PropertyMappingInfo<jobBilling>("Invoice Number",nameof(jobBilling.InvoiceNumber),"number"),
      new PropertyMappingInfo<jobBilling>("Amount", nameof(jobBilling.Amount), "amount"),
      new PropertyMappingInfo<jobBilling>("Date",nameof(jobBilling.DateBilled),"invoice date"),
      new PropertyMappingInfo<jobBilling>( "Description", nameof(jobBilling.Description),"description"),    
      new PropertyMappingInfo<jobBilling>( "Date Paid",nameof(jobBilling.DatePaid),"paid"),
      new PropertyMappingInfo<jobBilling>( "G/L Account", nameof(jobBilling.GLAccount),"account")
        };

    }

    public override string DisplayName
    {
        get
        {
            return "Import Billings";
        }

    }

    public List<ImportResult> Results
    {
        get { return _results; }
        set { Set(ref _results, value); }
    }

    public async Task<IEnumerable<jobBilling>> ConvertItemsAsync()
    {
        List<JsonDocument> data = Data.ToList();
        List<jobBilling> converted = new List<jobBilling>();
        IDictionary<string, (string PropertyName, Action<jobBilling, object> SetMethod)> map = ConvertDictionary();
        var importer = new DataImporter<jobBilling>(data, map);
        // Condense runs before the job lookup, so an invoice with many lines costs one JobId call
        // rather than one per line.
        var billings = importer.ImportData().Condense();
        foreach (jobBilling item in billings)
        {
            item.SetNewId();
            var jobno = item.jobNumber;
            if (jobno.IsEmpty()) continue;
            var jobid = await _service.JobId(jobno);
            item.jobId = jobid;
            // With FlipAmountSign set, an amount of 125.00 is stored as -125.00, and -40.00 as
            // 40.00.
            if (FlipAmountSign)
            {
                item.Amount = -(item.Amount);
            }

            // Billings whose job could not be resolved, or whose amount is zero, are dropped here
            // and never reach the import service.
            if (item.jobId.NotEmpty() && item.Amount != 0.0m)
                converted.Add(item);

        }

        return converted;
    }
    public override void TryAutoMatchProperties()
    {

        foreach (var map in this.Mappings)
        {
            var term = map?.Property?.AutoMatchTerm;
            if (term != null)
            {
                // The first key in Keys order whose text contains the term, ignoring case, wins:
                // with keys "Job Number" and "Invoice Number", the term "number" picks "Job
                // Number".
                var result = Keys.FirstOrDefault(k => k.Key.Contains(term, StringComparison.OrdinalIgnoreCase));
                if (result != null)
                {
                    map!.MapKey = result.Key;
                }

            }
        }
    }

    public override async Task ImportItemsAsync()
    {
        var results = new List<ImportResult>();
        var billings = await ConvertItemsAsync();
        foreach (jobBilling item in billings)
        {
            var jobno = item.jobNumber;
            if (jobno.IsEmpty()) continue;

            if (item.jobId.NotEmpty() && item.Amount != 0.0m)
            {
                ImportStatus = "Importing Invoice: " + item.InvoiceNumber;
                // OverwriteExisting is passed through. A false return marks the billing as failed,
                // but the loop goes on with the rest.
                var success = await _billings.Import(item, OverwriteExisting);
                if (success == false)
                {
                    results.Add(new ImportResult(item, false, jobno));
                    ImportStatus = "Error Importing Invoice: " + item.InvoiceNumber;
                    // The one-second wait keeps the error status on screen before the next invoice
                    // replaces it.
                    await Task.Delay(1000);
                }
                else
                {
                    results.Add(new ImportResult(item, true, jobno));
                }
            }
            else
            {
                results.Add(new ImportResult(item, false, jobno));
            }

        }

        // Results is set once at the end, so the list appears only after every billing has been
        // tried.
        Results = results;
    }



}

public class ImportResult
{
    public ImportResult(jobBilling b, bool success, string job)
    {
        Success = success;
        Billing = b;
        JobNumber = job;
    }

    public bool Success { get; private set; }
    public jobBilling Billing { get; private set; }
    public string JobNumber { get; private set; }
}

public static class JobBillingEX
{
    /// <summary>
    /// Groups lines by InvoiceNumber and condenses each group; ToList runs the grouping once
    /// instead of on every enumeration.
    /// </summary>
    public static IEnumerable<jobBilling> Condense(this IEnumerable<jobBilling> billings)
    {
        return billings.GroupBy(b => b.InvoiceNumber).Select(i => CondenseLines(i)).ToList();
    }

    private static jobBilling CondenseLines(this IEnumerable<jobBilling> lines)
    {
        jobBilling newbilling = new jobBilling();
        var first = lines.FirstOrDefault();
        if (first == null) return newbilling;
        // Job id and job number come from the first line that has one, so a blank first line does
        // not blank the invoice.
        newbilling.jobId = lines.FirstOrDefault(b => b.jobId.NotEmpty())?.jobId ?? string.Empty;
        newbilling.jobNumber = lines.FirstOrDefault(b => b.jobNumber.NotEmpty())?.jobNumber ?? string.Empty;
        newbilling.DateBilled = first.DateBilled;
        newbilling.InvoiceNumber = first.InvoiceNumber;
        // The G/L account comes from the last line that has one. Date, invoice number, manual flag
        // and amount come from the first line only, so amounts on later lines are not added.
        newbilling.GLAccount = lines.LastOrDefault(b => b.GLAccount.NotEmpty())?.GLAccount ?? string.Empty;
        newbilling.IsManualEntry = first.IsManualEntry;
        newbilling.DatePaid = lines.FirstOrDefault(b => b.DatePaid.HasValue)?.DatePaid;
        newbilling.Amount = first.Amount;
        var descbuilder = new StringBuilder();
        string? summary = null;
        foreach (var b in lines)
        {
            var desc = b.Description;
            if (desc != null)
                if (desc.Length > 2)
                {
                    // The summary ends up as the last description longer than two characters:
                    // lines "Welding" and "ok" give "Welding". If no line qualifies, the full
                    // joined text is used.
                    summary = b.Description;
                }

            // Every line adds a line break, null descriptions included, so the joined text keeps
            // one line per source line.
            descbuilder.AppendLine(b.Description);

        }

        newbilling.Description = descbuilder.ToString();
        newbilling.DescriptionSummary = summary ?? newbilling.Description;
        return newbilling;
    }
}
