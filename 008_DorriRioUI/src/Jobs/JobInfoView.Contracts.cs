/*
 * Exposes the job view model's change orders as contracts for a contracts screen and forwards
 * create, remove and edit commands. It also imports a contract from a PDF. The import picks a file
 * through a service from the locator, warns through a snackbar when the file is not a PDF, and
 * passes the bytes and name to the view model. A flag lets only one import run at a time, and
 * failures are reported through the locator instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using Dorririo.UI.Components.Attachments;
using Dorririo.UI.Tasks;
using Dorririo.UI.ViewModels;
using MudBlazor;
using Calteto.Repository;
using Microsoft.Extensions.DependencyInjection;

namespace Dorririo.UI.Jobs;

/// Web adapter for <see cref="JobInfoViewModel.Contracts" />.
public sealed class WebJobContractsScreen : IJobContractsScreen
{
    readonly JobInfoViewModel _vm;
    /// <summary>
    /// 0 means idle and 1 means an import is running; it changes only through Interlocked.
    /// </summary>
    int _importing;

    public WebJobContractsScreen( JobInfoViewModel vm )
    {
        _vm = vm ?? throw new System.ArgumentNullException( nameof( vm ));
        _vm.OnChange += () => PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( string.Empty ));
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    public IEnumerable<IJobChangeOrder>? ChangeOrders => _vm.ChangeOrders;
    public IJobChangeOrder? SelectedContract
    {
        get => _vm.SelectedContract;
        set
        {
            // A value that is not a jobChangeOrder becomes null, which clears the selection.
            jobChangeOrder? contract = value as jobChangeOrder;
            if( ReferenceEquals( _vm.SelectedContract, contract )) return;
            _vm.SelectedContract = contract;
            Raise( nameof( SelectedContract ));
        }
    }
    public INotifyPropertyChanged? Job => _vm.Job;
    public bool CanCreate => _vm.CanCreate;
    public decimal ContractsPercentBilled => _vm.Job?.PercentBilled ?? 0;
    public decimal ContractsJobTotal => _vm.Job?.ContractAmount ?? 0;
    public decimal ContractsAmount => _vm.Job?.ChangeOrderAmount ?? 0;
    public decimal ContractsDifference => _vm.Job?.ChangeOrderDifference ?? 0;
    public string ContractImportMessage => _vm.ContractImportMessage;

    public void NewJobContract() => _vm.NewJobContract();
    public void RemoveJobContract() => _vm.RemoveJobContract();
    public void CommitContractEdit( IJobChangeOrder contract ) => _vm.RecalcJobTotals();

    public IAttachmentDialogSource? GetContractAttachments( IJobChangeOrder? contract )
    {
        // A null contract or another IJobChangeOrder type gives no attachment source.
        if( contract is not jobChangeOrder jco ) return null;
        return new WebAttachmentDialogSource( jco, ContractLabel( jco ), _vm.Locator );
    }

    public async Task ImportContractPdf()
    {
        // A second call while an import runs returns at once without picking.
        if( Interlocked.CompareExchange( ref _importing, 1, 0 ) != 0 ) return;
        try
        {
            ITaskFilePicker? picker = _vm.Locator.Current.GetService<ITaskFilePicker>();
            // With no picker registered, the import does nothing.
            if( picker is null ) return;

            TaskFilePick? pick;
            try
            {
                pick = await picker.PickAsync();
            }
            catch( Exception cancel ) when( AttachmentPick.IsUserCancel( cancel ))
            {
                return;
            }

            if( pick is null ) return;
            if( pick.Type != AttachmentType.PDF )
            {
                ISnackbar? snackbar = _vm.Locator.Current.GetService<ISnackbar>();
                if( snackbar is not null ) snackbar.Add( "Choose a PDF contract to import.", Severity.Warning );
                return;
            }

            await _vm.ImportContractPdfAsync( pick.Data, pick.Name );
        }
        catch( Exception ex )
        {
            // Errors are sent through the locator, so callers' awaits complete normally.
            await _vm.Locator.SendErrorAsync( ex );
        }
        finally
        {
            // Clearing the flag in finally lets later imports run after any return or error.
            Interlocked.Exchange( ref _importing, 0 );
        }
    }

    static string ContractLabel( jobChangeOrder contract )
    {
        // Example: number "12" and description "Roof" give "12 · Roof"; a blank number gives just
        // the description.
        if( !string.IsNullOrWhiteSpace( contract.CONumber )) return contract.CONumber + " · " + contract.Description;
        return contract.Description;
    }

    void Raise( string name ) => PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( name ));
}
