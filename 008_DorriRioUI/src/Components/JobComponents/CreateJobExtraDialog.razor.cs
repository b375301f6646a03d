/*
 * Dialog that shows the next extra number on open, collects the fields for a new job extra, and
 * requires a non-blank scope. It then asks the view model to create the extra and closes with it
 * only when a result comes back.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Cards.Documents;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Components.JobComponents;

public partial class CreateJobExtraDialog : ComponentBase
{
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter]
    public JobInfoViewModel VM { get; set; } = null!;

    private string _numberPreview = string.Empty;
    private string _scope = string.Empty;
    private decimal _price;
    private decimal _fobPrice;
    private string? _jobType;
    private string? _bidNo;
    private bool _accepted;
    /// <summary>
    /// Starts as today; if the picker clears it, Create still sends today.
    /// </summary>
    private DateTime? _dateCreated = DateTime.Today;
    private bool _creating;
    private string? _scopeError;
    private bool _hasScopeError;

    protected override void OnInitialized()
    {
        _numberPreview = VM.GetNextExtraNumber();
    }

    private void Cancel() => MudDialog.Cancel();

    private async Task Create()
    {
        // Clears the last error so a corrected scope stops showing the old message.
        _scopeError = null;
        _hasScopeError = false;

        if (string.IsNullOrWhiteSpace(_scope))
        {
            _scopeError = "Scope is required.";
            _hasScopeError = true;
            return;
        }

        _creating = true;
        // The finally resets _creating even if creation throws.
        try
        {
            var extra = await VM.CreateJobExtraAsync(_scope, _price, _fobPrice, _dateCreated ?? DateTime.Today, _jobType, _bidNo, _accepted);
            // A null result leaves the dialog open.
            if (extra != null)
                MudDialog.Close(DialogResult.Ok(extra));
        }
        finally
        {
            _creating = false;
        }
    }
}
