/*
 * A MudBlazor dialog that asks for a date and a positive number of hours and hands them back as a
 * VacationAccrual. Callers use ShowAsync, which passes the starting values as parameters, opens
 * the dialog and awaits its result. OnInitialized copies those parameters into private fields. The
 * date picker and the hours field write edits back into those fields through change callbacks, and
 * each such event re-renders the dialog so the Add button's enabled state follows IsValid. Add
 * closes the dialog with the record only when the input is valid, while Cancel, Escape or the
 * close button make ShowAsync return null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Dorririo.UI.Components.PayrollComponents
{
    public class AddVacationAccrualDialog : ComponentBase
    {
        /// <summary>
        /// The date and hours this dialog returns.
        /// </summary>
        public sealed record VacationAccrual(DateTime Date, decimal Hours);

        /// <summary>
        /// Supplied by the dialog host when the component is opened through IDialogService; Cancel
        /// and Add close the dialog through it.
        /// </summary>
        [CascadingParameter]
        IMudDialogInstance MudDialog
        {
            get; set;
        }

        [Parameter]
        public DateTime Date { get; set; } = DateTime.Today;

        [Parameter]
        public decimal Hours { get; set; }

        /// <summary>
        /// Editable copies of the parameters: the fields are bound to the inputs and <see cref="Add"/> reads them.
        /// </summary>
        private DateTime? date;

        private decimal hours;

        /// <summary>
        /// Runs once, so the fields start from the caller's values and later edits never overwrite
        /// the Date and Hours parameters.
        /// </summary>
        protected override void OnInitialized()
        {
            date = Date;
            hours = Hours;
        }

        /// <summary>
        /// Hours must be strictly positive: 0.25 passes, while the default 0 fails, so a dialog
        /// opened with zero hours starts with Add disabled.
        /// </summary>
        private bool IsValid => date is not null && hours > 0;

        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// The check is repeated here although the button is already disabled when the input is
        /// invalid; on success .Date drops any time of day, so a picked value carrying an afternoon
        /// time is returned at midnight.
        /// </summary>
        private void Add()
        {
            if(IsValid)
                MudDialog.Close(DialogResult.Ok(new VacationAccrual(date!.Value.Date, hours)));
        }

        public static async Task<VacationAccrual> ShowAsync(IDialogService dialogs, DateTime date, decimal hours)
        {
            var parameters = new DialogParameters<AddVacationAccrualDialog>
            {
                { d => d.Date, date },
                { d => d.Hours, hours }
            };

            var reference = await dialogs.ShowAsync<AddVacationAccrualDialog>(
                "Add vacation accrual", parameters, new DialogOptions
                {
                    CloseOnEscapeKey = true,
                    CloseButton = true,
                    MaxWidth = MaxWidth.ExtraSmall,
                    FullWidth = true
                });

            var result = await reference.Result;
            // A canceled result, or one whose data isn't a VacationAccrual, maps to null, so
            // callers must check for null before reading the record.
            return result is { Canceled: false, Data: VacationAccrual accrual } ? accrual : null;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Fully qualified because inside this class the simple name MudDialog resolves to the
            // cascaded property.
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddComponentParameter(1, "Class", "add-vacation-accrual-dialog");
            builder.AddComponentParameter(2, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudText>(3);
                title.AddComponentParameter(4, "Typo", Typo.h6);
                title.AddComponentParameter(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, "Add vacation accrual")));
                title.CloseComponent();
            }));
            builder.AddComponentParameter(7, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenElement(8, "div");
                content.AddAttribute(9, "class", "add-vacation-accrual-fields");

                content.OpenComponent<MudDatePicker>(10);
                content.AddComponentParameter(11, "Label", "Date");
                content.AddComponentParameter(12, "Variant", Variant.Text);
                content.AddComponentParameter(13, "Margin", Margin.Dense);
                content.AddComponentParameter(14, "Editable", true);
                content.AddComponentParameter(15, "DateFormat", "M/d/yyyy");
                content.AddComponentParameter(16, "Required", true);
                content.AddComponentParameter(17, "Class", "add-vacation-accrual-date");
                // The picker shows the field's current value, and DateChanged stores the new pick;
                // because the callback targets this component, the dialog re-renders and
                // re-evaluates IsValid.
                content.AddComponentParameter(18, "Date", date);
                content.AddComponentParameter(19, "DateChanged",
                    EventCallback.Factory.Create<DateTime?>(this, value => { date = value; }));
                content.CloseComponent();

                content.OpenComponent<MudNumericField<decimal>>(21);
                content.AddComponentParameter(22, "Label", "Hours");
                content.AddComponentParameter(23, "Variant", Variant.Text);
                content.AddComponentParameter(24, "Margin", Margin.Dense);
                content.AddComponentParameter(25, "Format", "0.00");
                content.AddComponentParameter(26, "Step", 0.25m);
                content.AddComponentParameter(27, "HideSpinButtons", true);
                content.AddComponentParameter(28, "Class", "add-vacation-accrual-hours");
                // Shows the field in its error state whenever hours are zero or negative, matching
                // the rule in IsValid, so the error appears from the first render when the dialog
                // opens with 0.
                content.AddComponentParameter(29, "Error", hours <= 0);
                content.AddComponentParameter(30, "ErrorText", "Enter hours above zero");
                content.AddComponentParameter(31, "Value", hours);
                content.AddComponentParameter(32, "ValueChanged",
                    EventCallback.Factory.Create<decimal>(this, value => { hours = value; }));
                content.CloseComponent();

                content.CloseElement();
            }));
            builder.AddComponentParameter(33, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(34);
                actions.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddComponentParameter(36, "ChildContent", (RenderFragment)(label => label.AddContent(37, "Cancel")));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(39);
                actions.AddComponentParameter(40, "Variant", Variant.Filled);
                actions.AddComponentParameter(41, "Color", Color.Primary);
                // Recomputed on every render, which the change callbacks above trigger after each
                // edit.
                actions.AddComponentParameter(42, "Disabled", !IsValid);
                actions.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
                actions.AddComponentParameter(44, "ChildContent", (RenderFragment)(label => label.AddContent(45, "Add")));
                actions.CloseComponent();
            }));
            builder.CloseComponent();

            // Emitted after the dialog component; the rules target the class names set on the
            // fields container and the hours field, placing the two inputs side by side and
            // stacking them in one column below a 30rem viewport width.
            builder.AddMarkupContent(47, """
                <style>
                    .add-vacation-accrual-fields {
                        display: grid;
                        grid-template-columns: minmax(0, 12rem) minmax(0, 7rem);
                        gap: 1rem;
                        align-items: start;
                    }

                    .add-vacation-accrual-hours input {
                        text-align: end;
                        font-variant-numeric: tabular-nums;
                    }

                    @media (max-width: 30rem) {
                        .add-vacation-accrual-fields { grid-template-columns: minmax(0, 1fr); }
                    }
                </style>
                """);
        }
    }
}
