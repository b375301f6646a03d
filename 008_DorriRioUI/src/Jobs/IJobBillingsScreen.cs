using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;

namespace Dorririo.UI.Jobs;

/// <summary>
/// Orchestration seam for the job billings grid. Exposed to panes as a cascading
/// value so the dumb grid owns layout only; breakdown logic is unit-testable
/// without Blazor or DevExpress.
/// </summary>
public interface IJobBillingsScreen : INotifyPropertyChanged
{
    /// <summary>
    /// Rows shown in the billings grid. The Billings* totals below feed its footer.
    /// </summary>
    IEnumerable<jobBilling> Billings { get; }
    jobBilling? SelectedBilling { get; set; }

    INotifyPropertyChanged? Job { get; }
    decimal BillingsPercentBilled { get; }
    decimal BillingsBilled { get; }
    decimal BillingsDiscount { get; }
    decimal BillingsUnbilledPercent { get; }
    decimal BillingsUnbilled { get; }
    decimal BillingsBillable { get; }

    void NewJobBilling();
    void RemoveJobBilling();
    void CommitBillingEdit(jobBilling billing);
    /// <summary>
    /// Default members let screens without PDF import omit it; the default reports false and does
    /// nothing.
    /// </summary>
    bool CanImportBillingPdf => false;
    Task ImportBillingPdf() => Task.CompletedTask;
}

public interface IJobContractsScreen : INotifyPropertyChanged
{
    IEnumerable<IJobChangeOrder> ChangeOrders { get; }
    IJobChangeOrder? SelectedContract { get; set; }
    INotifyPropertyChanged? Job { get; }
    bool CanCreate { get; }
    decimal ContractsPercentBilled { get; }
    decimal ContractsJobTotal { get; }
    decimal ContractsAmount { get; }
    decimal ContractsDifference { get; }
    void NewJobContract();
    void RemoveJobContract();
    void CommitContractEdit(IJobChangeOrder contract);
    Components.Attachments.IAttachmentDialogSource GetContractAttachments(IJobChangeOrder contract);
    Task ImportContractPdf();
    /// <summary>
    /// Null by default, meaning there is no import message to show.
    /// </summary>
    string? ContractImportMessage => null;
}

/// <summary>
/// Sums for the billings footer. Kept UI-side so the view model
/// can move without changing calculation unit tests.
/// </summary>
public static class JobBillingsTotals
{
    /// <summary>
    /// A null sequence or null rows add nothing, so an empty or missing list totals 0.
    /// </summary>
    public static decimal Amount(IEnumerable<jobBilling>? rows) =>
        rows?.Where(b => b is not null).Sum(b => b.Amount) ?? 0m;
}
