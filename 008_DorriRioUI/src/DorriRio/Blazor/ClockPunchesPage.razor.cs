/*
 * Hosts the clock punch screen for authorized users and resolves a WebClockPunchScreen from DI
 * when no model was supplied. It sets the model's CommitFocusedEdit to this page's method, so the
 * model can ask the panel to finish an in-progress edit. That hook is cleared on the previous
 * model when the model changes and again on dispose. Job code lists are cached per employee and
 * cleared when operations, the selected employee, busy state or all properties change, and on
 * reload.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Dorririo.UI.Clock;
using Dorririo.UI.Components;

namespace DorriRio.Blazor;

[Authorize]
[Route("/payroll/clock-punches")]
public partial class ClockPunchesPage : ViewModelComponentBase<IClockPunchScreen>
{
    private readonly ClockPunchCodeCache _codes = new();
    private IClockPunchScreen? _editHook;
    private ClockPunchesPanel? _panel;
    /// <summary>
    /// For example, a WebClockPunchScreen with EmployeesLoaded false disables actions, and any
    /// other screen type enables them.
    /// </summary>
    private bool ActionsEnabled => VM is not WebClockPunchScreen web || web.EmployeesLoaded;

    [Inject]
    private IServiceProvider Services { get; set; } = null!;

    protected override void OnInitialized()
    {
        if (VM is null)
        {
            // GetRequiredService throws if WebClockPunchScreen is not registered, rather than
            // leaving VM null.
            VM = Services.GetRequiredService<WebClockPunchScreen>();
        }

        base.OnInitialized();
    }

    protected override void OnViewModelChanged()
    {
        if (_editHook is not null)
        {
            // Detach the old model first so it can no longer call into this page.
            _editHook.CommitFocusedEdit = null;
        }

        _editHook = VM;
        if (VM is not null)
        {
            VM.CommitFocusedEdit = CommitFocusedEdit;
        }

        // Cached codes were computed by the previous model, so they are discarded.
        _codes.Clear();
    }

    protected override void OnObservedPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A null property name is treated as "everything changed" and also clears the cache.
        if (e.PropertyName is nameof(IClockPunchScreen.Operations)
            or nameof(IClockPunchScreen.SelectedEmployeeId)
            or nameof(IClockPunchScreen.IsBusy) or null)
        {
            _codes.Clear();
        }
    }

    private Task OnWeekEnding(DateTime? date)
    {
        // Both a missing model and a cleared date leave state unchanged.
        if (VM is null || date is null)
        {
            return Task.CompletedTask;
        }

        VM.WeekEnding = date;
        return Task.CompletedTask;
    }

    private Task PreviousWeek()
    {
        VM?.PreviousWeek();
        return Task.CompletedTask;
    }

    private Task NextWeek()
    {
        VM?.NextWeek();
        return Task.CompletedTask;
    }

    private Task SelectEmployee(string id)
    {
        VM?.SelectEmployee(id);
        return Task.CompletedTask;
    }

    private Task SelectOperation(Cards.Documents.ClockOperation operation)
    {
        if (VM is not null)
        {
            VM.Current = operation;
        }

        return Task.CompletedTask;
    }

    private Task AddPunch()
    {
        VM?.AddPunch();
        return Task.CompletedTask;
    }

    private Task VoidPunch(IReadOnlyList<Cards.Documents.ClockOperation> operations)
    {
        VM?.VoidPunches(operations);
        return Task.CompletedTask;
    }

    private async Task SavePunches()
    {
        if (VM is null)
        {
            return;
        }

        // VM was checked just above, but the lambda reads VM again when it runs.
        await ClockPunchSaveGate.CommitThen(CommitFocusedEdit, () => VM.SaveAsync());
    }

    private async Task CommitFocusedEdit()
    {
        // Does nothing once the page is disposed, or before the panel has been captured.
        if (IsDisposed || _panel is null)
        {
            return;
        }

        try
        {
            // InvokeAsync runs the commit on the renderer's context, since the model may call this
            // hook from elsewhere. An InvalidOperationException is ignored, so the caller
            // continues.
            await InvokeAsync(() => _panel.CommitPendingEditAsync());
        }
        catch (InvalidOperationException)
        {
        }
    }

    private Task ReloadPunches()
    {
        VM?.Reload();
        // Reloading can change the operations, so cached codes are dropped.
        _codes.Clear();
        return Task.CompletedTask;
    }

    private Task OnPunchEdited(Cards.Documents.ClockOperation operation)
    {
        VM?.MarkEdited(operation);
        return Task.CompletedTask;
    }

    private IReadOnlyList<Cards.Documents.jobcode> CodesFor(Cards.Documents.ClockOperation operation)
    {
        // Operations without an employee id all share a single cache key.
        var key = operation.EmployeeId ?? string.Empty;
        // With no model the factory yields null.
        return _codes.Get(key, () => VM?.CodesFor(operation));
    }

    public override void Dispose()
    {
        if (_editHook is not null)
        {
            // Clearing the hook stops the model from calling into a disposed page.
            _editHook.CommitFocusedEdit = null;
        }

        _codes.Clear();
        base.Dispose();
    }
}
