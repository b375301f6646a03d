/*
 * Renders the clock punch page. When no screen model is attached it shows a single padded text
 * line. Otherwise it renders one ClockPunchesPanel whose parameters are read from VM and from page
 * members. The panel's user actions come back through callbacks to handler methods on this page,
 * and those handlers call into VM. The panel instance is stored in _panel, which stays null until
 * the loaded branch has rendered at least once.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Dorririo.UI.Clock;
using Dorririo.UI.Components;
using System;
using System.Collections.Generic;

namespace DorriRio.Blazor;

public partial class ClockPunchesPage : ViewModelComponentBase<IClockPunchScreen> {
    /// <summary>
    /// The integer in each builder call is the sequence number that Blazor's diff uses to match
    /// frames between renders, so each call site keeps a fixed number. The two branches use
    /// separate ranges (0–3 and 4–24), so switching between them is treated as different content
    /// rather than as an update.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
        // Placeholder branch for a null VM, so nothing below reads a null model.
        if (VM is null)
        {
            __builder.OpenComponent<MudBlazor.MudText>(0);
            __builder.AddComponentParameter(1, "Class", "pa-4");
            // ChildContent is a RenderFragment lambda that writes the message through its own
            // nested builder.
            __builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 => {
                __builder2.AddContent(3, "Clock punches are not loaded.");
            }
            ));
            __builder.CloseComponent();
        }
        else
        {
            __builder.OpenComponent<Dorririo.UI.Components.ClockPunchesPanel>(4);
            // WeekEnding and WeekEndingChanged form the usual value/changed pair. OnWeekEnding
            // ignores a null date, so clearing the picker leaves VM.WeekEnding as it was.
            __builder.AddComponentParameter(5, "WeekEnding", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.DateTime>>(VM.WeekEnding));
            // Creating each callback with this as receiver makes Blazor re-render this page after
            // the handler finishes, so changes made to VM show up without an explicit
            // StateHasChanged.
            __builder.AddComponentParameter(6, "WeekEndingChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Nullable<System.DateTime>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<System.DateTime>>(this, OnWeekEnding)));
            __builder.AddComponentParameter(7, "PreviousWeek", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, PreviousWeek)));
            __builder.AddComponentParameter(8, "NextWeek", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, NextWeek)));
            __builder.AddComponentParameter(9, "Departments", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<Dorririo.UI.Components.ClockPunchDepartmentItem>>(VM.Departments));
            __builder.AddComponentParameter(10, "SelectedEmployeeId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(VM.SelectedEmployeeId));
            __builder.AddComponentParameter(11, "EmployeeSelected", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, SelectEmployee)));
            __builder.AddComponentParameter(12, "Operations", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<Cards.Documents.ClockOperation>>(VM.Operations));
            __builder.AddComponentParameter(13, "CurrentOperation", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Cards.Documents.ClockOperation>(VM.Current));
            __builder.AddComponentParameter(14, "CurrentOperationChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Cards.Documents.ClockOperation>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Cards.Documents.ClockOperation>(this, SelectOperation)));
            __builder.AddComponentParameter(15, "CanEdit", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(VM.CanEdit));
            __builder.AddComponentParameter(16, "IsBusy", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(VM.IsBusy));
            // ActionsEnabled comes from the page, not the model. It is true for any non-web
            // screen, and for a WebClockPunchScreen only once EmployeesLoaded is true.
            __builder.AddComponentParameter(17, "ActionsEnabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(ActionsEnabled));
            __builder.AddComponentParameter(18, "AddPunch", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, AddPunch)));
            // The callback carries a list, so several selected operations are voided in one
            // VoidPunches call.
            __builder.AddComponentParameter(19, "VoidPunch", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Collections.Generic.IReadOnlyList<Cards.Documents.ClockOperation>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Collections.Generic.IReadOnlyList<Cards.Documents.ClockOperation>>(this, VoidPunch)));
            __builder.AddComponentParameter(20, "SavePunches", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, SavePunches)));
            __builder.AddComponentParameter(21, "ReloadPunches", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, ReloadPunches)));
            __builder.AddComponentParameter(22, "PunchEdited", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Cards.Documents.ClockOperation>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Cards.Documents.ClockOperation>(this, OnPunchEdited)));
            // CodesFor is passed as a plain Func rather than an EventCallback, so calling it from
            // the panel does not trigger a re-render here. Its results are looked up per employee
            // id in _codes.
            __builder.AddComponentParameter(23, "CodesFor", (System.Func<Cards.Documents.ClockOperation, System.Collections.Generic.IReadOnlyList<Cards.Documents.jobcode>>)CodesFor);
            // Stores the rendered panel so that CommitFocusedEdit can ask it to commit a pending
            // edit.
            __builder.AddComponentReferenceCapture(24, (__value) => {
                _panel = (Dorririo.UI.Components.ClockPunchesPanel)__value;
            }
            );
            __builder.CloseComponent();
        }
    }
}
