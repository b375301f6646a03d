/*
 * Asks the user, in a MudBlazor dialog, for a date, an optional time of day and a minutes amount,
 * then returns them as one answer. AskAsync passes the parameters and awaits the result.
 * OnInitialized splits Value into editable date and time fields, and Ok joins them again into a
 * TimeCardToolAnswer.
 */
using MudBlazor;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace Dorririo.UI.Components.PayrollComponents;

public partial class TimeCardToolDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter] public bool ShowTime { get; set; }
    [Parameter] public bool ShowMinutes { get; set; }
    [Parameter] public string Title { get; set; } = string.Empty;
    [Parameter] public string Question { get; set; } = string.Empty;
    [Parameter] public DateTime Value { get; set; } = DateTime.Today;

    private DateTime? _date;
    private TimeSpan? _time;
    private decimal _minutes;

    protected override void OnInitialized()
    {
        _date = Value.Date;
        _time = Value.TimeOfDay;
    }

    private void Ok()
    {
        // A cleared date falls back to the original Value, and the .Date below drops its time
        // part.
        var date = _date ?? Value;
        // With ShowTime off, any entered time is ignored, so a value of 14:30 yields midnight of
        // that day.
        var time = ShowTime ? _time ?? TimeSpan.Zero : TimeSpan.Zero;
        MudDialog.Close(DialogResult.Ok(new TimeCardToolAnswer(date.Date + time, _minutes)));
    }

    private void Cancel() => MudDialog.Cancel();

    public static async Task<TimeCardToolAnswer?> AskAsync(
        IDialogService dialogs,
        string title,
        string question,
        DateTime value,
        bool timeField = true,
        bool minutes = true)
    {
        var parameters = new DialogParameters<TimeCardToolDialog>
        {
            { d => d.Title, title },
            { d => d.Question, question },
            { d => d.Value, value },
            { d => d.ShowTime, timeField },
            { d => d.ShowMinutes, minutes }
        };

        var options = new DialogOptions
        {
            CloseOnEscapeKey = true,
            CloseButton = true,
            MaxWidth = MudBlazor.MaxWidth.ExtraExtraLarge,
            FullWidth = true
        };

        var dialog = await dialogs.ShowAsync<TimeCardToolDialog>(title, parameters, options);
        var result = await dialog.Result;

        // Both a missing result and a cancelled dialog give the caller null.
        if (result == null || result.Canceled)
        {
            return null;
        }

        return result.Data as TimeCardToolAnswer;
    }
}
