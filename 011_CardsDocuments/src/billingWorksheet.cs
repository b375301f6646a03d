/*
 * Billing worksheet document for a job, synced in the Jobs group and in JobsInfo by jobId, and
 * authorized under Jobs. It owns a collection of billingWorksheetLine subdocuments. Its totals are
 * computed from those lines on every read and are never stored.
 */
using static Cards.Documents.SyncGroups;
using System;
using System.Linq;
using Calteto.Repository;

namespace Cards.Documents;

[SyncGroup(nameof(Jobs))]
[SyncGroup(JobsInfo, nameof(jobId))]
[CardsAuth(nameof(Jobs))]
public partial class billingWorksheet:TDocument
{
    private ObservableDocumentCollection<billingWorksheetLine> lines;
    /// <summary>
    /// Creates the Lines collection up front; the totals still use ?. and fall back to 0 when Lines
    /// is set to null.
    /// </summary>
    public billingWorksheet() : base() {
        lines = new(this, nameof(Lines));
    }
    public string jobId
    {
        get => jobId1;
        set => Set(ref jobId1, value);
    }

    public string name
    {
        get => name1;
        set => Set(ref name1, value);
    }

    public string number
    {
        get => _number;
        set => Set(ref _number, value);
    }
    public string scope
    {
        get => scope1;
        set => Set(ref scope1, value);
    }

    public string Description {
        get => description;
        set => Set(ref description, value);
    }

    public DateTime Date {
        get => date;
        set => Set(ref date, value);
    }

    public ObservableDocumentCollection<billingWorksheetLine> Lines {
        get => lines;
        set => Set(ref lines, value);
    }

    string jobId1;
    string name1;
    string scope1;
    string description;
    DateTime date;
    string _number;
    /// <summary>
    /// Lines with PreviousComplete 100, NowComplete 50, Materials 10 and Retainage 16 give
    /// TotalAmountDue 160.
    /// </summary>
    public decimal TotalAmountDue => Lines?.Sum(l => l.CompletedToDate) ?? 0.0m;
    public decimal LessRetainage => Lines?.Sum(l => l.Retainage) ?? 0.0m;
    public decimal LessPreviousBilled => Lines?.Sum(l => l.PreviousComplete) ?? 0.0m;
    /// <summary>
    /// With those numbers: (160 - 16) - 100 = 44 due this period.
    /// </summary>
    public decimal AmountDueThisPeriod => (TotalAmountDue - LessRetainage) - LessPreviousBilled;
}

/// <summary>
/// One worksheet line: a scheduled Value plus previous, current and materials amounts, from which
/// completion and balance are derived.
/// </summary>
public class billingWorksheetLine : Calteto.Documents.SubDocument
{
    public string parentId
    {
        get => parentId1;
        set => Set(ref parentId1, value);
    }
    public string Description {
        get => description;
        set => Set(ref description, value);
    }

    public decimal Value {
        get => _value;
        set => Set(ref _value, value);
    }

    public decimal PreviousComplete {
        get => previousComplete;
        set => Set(ref previousComplete, value);
    }

    public decimal NowComplete {
        get => nowComplete;
        set => Set(ref nowComplete, value);
    }

    public decimal Materials {
        get => materials;
        set => Set(ref materials, value);
    }

    /// <summary>
    /// Previous 100 + now 50 + materials 10 = 160.
    /// </summary>
    public decimal CompletedToDate => PreviousComplete + NowComplete + Materials;
    /// <summary>
    /// A ratio, not scaled to 100: Value 400 and 160 completed give 0.4. A Value of 0 throws
    /// DivideByZeroException, because decimal division does.
    /// </summary>
    public decimal Percent => CompletedToDate/Value;
    /// <summary>
    /// Value 400 minus 160 completed leaves 240.
    /// </summary>
    public decimal Balance => Value-CompletedToDate;

    public decimal Retainage {
        get => retainage;
        set => Set(ref retainage, value);
    }
    string description;
    decimal _value;
    decimal previousComplete;
    decimal nowComplete;
    decimal materials;
    decimal retainage;
    string parentId1;
}
