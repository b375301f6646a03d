/*
 * Asks for a new report name, starting from ReportName, and closes the MudBlazor dialog with the
 * trimmed name or as canceled. ShowAsync opens the dialog and turns its result into a string or
 * null. After the first render, the field gets focus with its text selected. Focus and typing are
 * tracked through DOM events that bubble up to the wrapping div. Yes sets `_tried` on a blank
 * name, and those flags together decide when the field shows its error.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Calteto.Blazor;

namespace Dorririo.UI.Components.ReportComponents
{
    /// <summary>
    /// Rename the current report: pre-fills the report name, opens with the cursor in the field and
    /// the name selected; Yes/Enter close with the new name, No/Esc/close button close empty.
    /// </summary>
    public class RenameReportDialog : ComponentBase
    {
        private MudTextField<string> _field;
        /// <summary>
        /// Set on the first Yes with a blank name and never cleared, so the error can return later
        /// whenever the name is blank again.
        /// </summary>
        private bool _tried;
        /// <summary>
        /// True while the latest input event carried non-blank text, so the error clears as soon as
        /// the user types, whatever Name holds at that moment; losing focus resets it.
        /// </summary>
        private bool _typedNonBlank;
        private bool _fieldFocused;

        private string Name { get; set; }
        private bool IsBlank => string.IsNullOrWhiteSpace(Name);

        [CascadingParameter]
        private IMudDialogInstance MudDialog { get; set; }

        [Parameter]
        public string ReportName { get; set; }

        protected override void OnInitialized()
        {
            // Runs once, so a later ReportName change does not overwrite what the user has typed.
            Name = ReportName;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender)
                return;

            // Yields once before focusing, so the focus call runs in a later continuation than the
            // first-render callback.
            await Task.Yield();
            await FocusNameAsync(select: true);
        }

        private Task FocusNameAsync(bool select) => ElementFocus.TryAsync(async () =>
        {
            // The reference capture may not have run yet; in that case no focus is attempted.
            if (_field is null)
                return;

            await _field.FocusAsync();
            if (select)
                await _field.SelectAsync();
        });

        private void OnTyped(ChangeEventArgs e)
        {
            _typedNonBlank = !string.IsNullOrWhiteSpace(e.Value as string);
        }

        private void OnFieldFocusIn() => _fieldFocused = true;

        private void OnFieldFocusOut()
        {
            _fieldFocused = false;
            _typedNonBlank = false;
        }

        /// <summary>Name only when it isn't blank; otherwise flag the field and ask to enter one.</summary>
        private async Task Yes()
        {
            if (IsBlank)
            {
                _tried = true;
                // Refocuses only when focus is outside the field, and without selecting, so a
                // caret the user already placed is not replaced by a selection.
                if (!_fieldFocused)
                    await FocusNameAsync(select: false);

                return;
            }

            // Blank was ruled out above, so the trimmed name is never empty; for example, "  Q3
            // Sales " closes with "Q3 Sales".
            MudDialog.Close(DialogResult.Ok(Name.Trim()));
        }

        /// <summary>No rename (the empty / close case).</summary>
        private void No() => MudDialog.Cancel();

        /// <summary>Shared dialog metrics — full width; Escape closes, close button shown.</summary>
        public static DialogOptions Options() => new()
        {
            CloseOnEscapeKey = true, CloseButton = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true
        };

        /// <summary>Open the rename dialog; the new name, or null if the user closed without renaming.</summary>
        public static async Task<string> ShowAsync(IDialogService dialogs, string reportName)
        {
            var parameters = new DialogParameters<RenameReportDialog>
            {
                { d => d.ReportName, reportName }
            };
            var dialog = await dialogs.ShowAsync<RenameReportDialog>("Rename Report", parameters, Options());
            var result = await dialog.Result;
            // Yes gives Ok("Q3 Sales"), which returns "Q3 Sales"; No, Escape or the close button
            // cancel and return null, as does any result whose Data is not a string.
            return result is { Canceled: false } and { Data: string name } ? name : null;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddComponentParameter(1, "Class", "rename-report-dialog");
            // Stops the dialog from choosing a focus target itself; OnAfterRenderAsync focuses and
            // selects the name field instead.
            builder.AddComponentParameter(2, "DefaultFocus", DefaultFocus.None);
            builder.AddComponentParameter(3, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudText>(4);
                title.AddComponentParameter(5, "Typo", Typo.h6);
                title.AddComponentParameter(6, "ChildContent", (RenderFragment)(text => text.AddContent(7, "Rename Report")));
                title.CloseComponent();
            }));
            builder.AddComponentParameter(8, "DialogContent", (RenderFragment)(body =>
            {
                body.OpenElement(9, "div");
                body.AddAttribute(10, "class", "rename-report-body");
                body.AddAttribute(11, "data-sc-enter-find");
                // Input and focus events from the text field bubble to this div, which feeds
                // OnTyped and the focus flags.
                body.AddAttribute(12, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnTyped));
                body.AddAttribute(13, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, OnFieldFocusIn));
                body.AddAttribute(14, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnFieldFocusOut));
                body.OpenComponent<MudTextField<string>>(15);
                body.AddComponentParameter(16, "Label", "Report Name:");
                body.AddComponentParameter(17, "Placeholder", "Enter Report Name");
                body.AddComponentParameter(18, "Variant", Variant.Text);
                // Example: Yes with "" turns the error on; typing "a" turns it off through
                // `_typedNonBlank`; if the field is cleared and then blurred, the flag resets and
                // the error shows again.
                body.AddComponentParameter(19, "Error", _tried && IsBlank && !_typedNonBlank);
                body.AddComponentParameter(20, "ErrorText", "Enter a report name");
                body.AddComponentParameter(21, "Class", "rename-report-name");
                body.AddComponentParameter(22, "Value", Name);
                // Two-way binding: Name follows the field, and both IsBlank and Yes read it.
                body.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => Name = value));
                body.AddComponentReferenceCapture(24, value => _field = (MudTextField<string>)value);
                body.CloseComponent();
                body.CloseElement();
            }));
            builder.AddComponentParameter(25, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(26);
                actions.AddComponentParameter(27, "Variant", Variant.Filled);
                actions.AddComponentParameter(28, "Color", Color.Primary);
                actions.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Yes));
                actions.AddComponentParameter(30, "data-sc-find", true);
                actions.AddComponentParameter(31, "ChildContent", (RenderFragment)(text => text.AddContent(32, "Yes")));
                actions.CloseComponent();
                actions.AddMarkupContent(33, " ");
                actions.OpenComponent<MudButton>(34);
                actions.AddComponentParameter(35, "Variant", Variant.Outlined);
                actions.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, No));
                actions.AddComponentParameter(37, "ChildContent", (RenderFragment)(text => text.AddContent(38, "No")));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
