/*
 * Exposes the job view model's billings to a billings screen. The list, the selection and the job
 * totals read straight through, and commands forward to the view model. Any view model change
 * raises PropertyChanged with an empty name, which tells listeners that all properties may have
 * changed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Cards.Documents;
using Cards.Services;
using Dorririo.UI.ViewModels;
using Calteto.Repository;
using Calteto.Tools;

namespace Dorririo.UI.Jobs;

/// Web adapter for <see cref="JobInfoViewModel.Billings" />.
public sealed class WebJobBillingsScreen : IJobBillingsScreen
{
    readonly JobInfoViewModel _vm;

    public WebJobBillingsScreen( JobInfoViewModel vm )
    {
        _vm = vm ?? throw new System.ArgumentNullException( nameof( vm ));
        _vm.OnChange += () => PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( string.Empty ));
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    public IEnumerable<jobBilling>? Billings => _vm.Billings;
    public jobBilling? SelectedBilling
    {
        get => _vm.SelectedBilling;
        set
        {
            // Setting the same billing again raises no event.
            if( ReferenceEquals( _vm.SelectedBilling, value )) return;
            _vm.SelectedBilling = value;
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( nameof( SelectedBilling )));
        }
    }
    public INotifyPropertyChanged? Job => _vm.Job;
    /// <summary>
    /// Each total reads 0 while no job is loaded.
    /// </summary>
    public decimal BillingsPercentBilled => _vm.Job?.PercentBilled ?? 0;
    public decimal BillingsBilled => _vm.Job?.TotalAmountBilled ?? 0;
    public decimal BillingsDiscount => _vm.Job?.Discount ?? 0;
    public decimal BillingsUnbilledPercent => _vm.Job?.UnbilledPercent ?? 0;
    public decimal BillingsUnbilled => _vm.Job?.UnbilledAmount ?? 0;
    public decimal BillingsBillable => _vm.Job?.BillableAmount ?? 0;

    public void NewJobBilling() => _vm.NewJobBilling();
    public void RemoveJobBilling() => _vm.RemoveJobBilling();
    /// <summary>
    /// The edited billing is not used; committing any billing recalculates all job totals.
    /// </summary>
    public void CommitBillingEdit( jobBilling billing ) => _vm.RecalcJobTotals();
}
