/*
 * Blazor dialog that loads one year's vacation entries through the caller's Load delegate and
 * shows accrued, used and available hours. Every load and change goes through RunAsync, which
 * turns an exception into a message shown in the dialog instead of letting it propagate. Adding a
 * manual accrual, adding year-to-date accruals and removing an accrual each run their delegate and
 * then reload. An action whose delegate is null does nothing.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Dorririo.UI.Components.PayrollComponents;

/// <summary>A person's vacation account: accrued hours minus hours used, for one calendar year.</summary>
public partial class VacationDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>Person shown in the title.</summary>
    [Parameter, EditorRequired] public string Name { get; set; } = "";
    /// <summary>
    /// Copied into the private year field only once, at initialization, so later changes to this
    /// parameter don't change the year shown.
    /// </summary>
    [Parameter] public int Year { get; set; } = DateTime.Today.Year;

    /// <summary>Returns the entries for one year.</summary>
    [Parameter, EditorRequired] public Func<int, Task<IReadOnlyList<VacationEntry>>> Load { get; set; } = null!;

    /// <summary>Supplies the suggested date and hours for a manual accrual.</summary>
    [Parameter] public Func<(DateTime Date, decimal Hours)>? SuggestAccrual { get; set; }

    /// <summary>Saves a manual accrual. Null disables manual accruals.</summary>
    [Parameter] public Func<DateTime, decimal, Task>? SaveAccrual { get; set; }

    /// <summary>Adds the year-to-date monthly accruals. Null disables it.</summary>
    [Parameter] public Func<Task>? AddYearToDate { get; set; }

    /// <summary>Removes an accrual. Null means accruals can't be removed.</summary>
    [Parameter] public Func<VacationEntry, Task>? RemoveAccrual { get; set; }

    private IReadOnlyList<VacationEntry> entries = [];
    private int year;
    private bool busy;
    private string? error;

    [Inject] private IDialogService Dialogs { get; set; } = null!;

    protected override async Task OnInitializedAsync()
    {
        year = Year;
        await ReloadAsync();
    }

    private async Task SetYearAsync(int value)
    {
        // Ignores the year already shown and values outside 1900 to 2999, so 3000 leaves the year
        // and the entries unchanged.
        if (value == year || value < 1900 || value > 2999) return;

        year = value;
        await ReloadAsync();
    }

    private Task ReloadAsync() => RunAsync(async () =>
                                               entries = await Load(year));

    private async Task RunAsync(Func<Task> work)
    {
        busy = true;
        error = null;
        // Renders before awaiting, so the busy state and cleared error show while the work runs.
        StateHasChanged();
        try
        {
            await work();
        }
        catch (Exception ex)
        {
            error = ex.Message;
        }
        finally
        {
            busy = false;
        }
    }

    private async Task AddManualAsync()
    {
        // When SuggestAccrual is null, the accrual dialog starts at today with 0 hours.
        if (SaveAccrual is null) return;

        (var date, var hours) = SuggestAccrual?.Invoke()
                             ?? (DateTime.Today, 0m);
        AddVacationAccrualDialog.VacationAccrual? accrual = await AddVacationAccrualDialog.ShowAsync(Dialogs, date, hours);
        // A null result from the dialog ends the method without saving.
        if (accrual is null) return;

        await RunAsync(() => SaveAccrual(accrual.Date, accrual.Hours));
        // The reload clears the error, so the save failure is kept and restored unless the reload
        // fails too, in which case the reload's message wins.
        string? failure = error;
        await ReloadAsync();
        error ??= failure;
    }

    private async Task AddYearToDateAsync()
    {
        if (AddYearToDate is null) return;
        await RunAsync(AddYearToDate);
        string? failure = error;
        await ReloadAsync();
        error ??= failure;
    }

    private async Task RemoveAsync(VacationEntry entry)
    {
        // Only accrual entries can be removed; entries for used hours are skipped.
        if (RemoveAccrual is null || !entry.IsAccrual) return;
        await RunAsync(() => RemoveAccrual(entry));
        string? failure = error;
        await ReloadAsync();
        error ??= failure;
    }

    private void Close() => MudDialog.Close();

    /// <summary>
    /// Options for opening this dialog: Escape or the close button closes it.
    /// </summary>
    public static DialogOptions Options() => new()
                                             {
                                                 CloseOnEscapeKey = true,
                                                 CloseButton      = true,
                                                 MaxWidth         = MaxWidth.Medium,
                                                 FullWidth        = true
                                             };

    private decimal Accrued => entries.Where(e => e.IsAccrual).Sum(e => e.Hours);
    private decimal Used    => entries.Where(e => !e.IsAccrual).Sum(e => e.Hours);
    /// <summary>
    /// For example, 80 accrued and 24 used give 56; the value goes negative when used exceeds
    /// accrued.
    /// </summary>
    private decimal Available => Accrued - Used;
}
