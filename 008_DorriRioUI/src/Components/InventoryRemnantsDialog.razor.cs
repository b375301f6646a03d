/*
 * Opens a dialog that loads the reports that can be linked to a piece, then either links a chosen
 * report to the piece and its family or uploads a file to attach as a new report through the view
 * model. A successful link or attach closes the dialog and returns the report id. ShowAsync opens
 * it with the detail and view model. The uploaded bytes are held in _file until Attach sends them
 * on.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using Dorririo.UI.ViewModels;
using Calteto.Tools;

namespace Dorririo.UI.Components;

/// <summary>Shows a piece's parent, its remnants and its material test reports, and links or attaches a report to the whole family.</summary>
public partial class InventoryRemnantsDialog
{
    private string _description = string.Empty;
    private string? _fileName;
    private byte[]? _file;
    /// <summary>
    /// Starts empty so the list can render before loading finishes, and stays empty when ViewModel
    /// or Detail is missing.
    /// </summary>
    private IReadOnlyList<materialTestReport> _linkable = Array.Empty<materialTestReport>();
    private bool _busy;
    private string? _linkReportId;

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Parameter] public InventoryRemnantDetail Detail { get; set; } = null!;
    [Parameter] public InventoryViewModel? ViewModel { get; set; }

    protected override async Task OnInitializedAsync()
    {
        if (ViewModel is not null && Detail is not null)
            _linkable = await ViewModel.LinkableReportsAsync(Detail.Item);
    }

    private static string ReportLabel(materialTestReport report)
    {
        var label = string.IsNullOrEmpty(report.Description) ? report.Id : report.Description;
        // Uses Id when the description is empty, so Id "R1" with heat "H7" gives "R1 (heat H7)".
        return string.IsNullOrEmpty(report.heatnumber) ? label : $"{label} (heat {report.heatnumber})";
    }

    private void LinkExisting()
    {
        if (ViewModel is null || Detail is null || string.IsNullOrEmpty(_linkReportId)) return;
        // The selected id must match a loaded report, or nothing happens.
        var report = _linkable.FirstOrDefault(r => r.Id == _linkReportId);
        if (report is null) return;
        // The item comes first and duplicate ids keep their first entry, so an item already in
        // Family is linked only once.
        var family = Detail.Family.Prepend(Detail.Item).GroupBy(i => i.Id).Select(g => g.First()).ToList();
        if (ViewModel.LinkExistingReport(report, family))
            MudDialog.Close(DialogResult.Ok(_linkReportId!));
    }

    private async Task OnFile(InputFileChangeEventArgs e)
    {
        var file = e.File;
        _fileName = file.Name;
        // Only fills an empty description, so text the user typed is kept.
        if (string.IsNullOrEmpty(_description))
            _description = Path.GetFileNameWithoutExtension(file.Name);
        // Caps the read at 10,485,760 bytes, and a larger file makes the read fail.
        await using var stream = file.OpenReadStream(10 * 1024 * 1024);
        await using var memory = new MemoryStream();
        await stream.CopyToAsync(memory);
        _file = memory.ToArray();
    }

    private async Task Attach()
    {
        if (ViewModel is null || Detail is null) return;
        _busy = true;
        try
        {
            // _file and _fileName are still null if no file was chosen.
            var report = await ViewModel.AttachReportAsync(Detail.Item, Detail.Family, _description, _file, _fileName);
            if (report is not null) MudDialog.Close(DialogResult.Ok(report.Id));
        }
        finally
        {
            // Resetting here clears _busy even when AttachReportAsync throws.
            _busy = false;
        }
    }

    private void Close() => MudDialog.Close();

    public static DialogOptions Options() => new()
    {
        CloseOnEscapeKey = true,
        CloseButton = true,
        MaxWidth = MaxWidth.Large,
        FullWidth = true
    };

    public static Task<IDialogReference> ShowAsync(IDialogService dialogs, InventoryRemnantDetail detail,
        InventoryViewModel viewModel)
    {
        var parameters = new DialogParameters<InventoryRemnantsDialog>
        {
            { d => d.Detail, detail },
            { d => d.ViewModel, viewModel }
        };
        return dialogs.ShowAsync<InventoryRemnantsDialog>("Remnants", parameters, Options());
    }
}
