/*
 * Autocomplete picker for businessRecord items with a fixed Vendor label, bound two-way through
 * SelectedItem and SelectedItemChanged. After typing pauses for 300 ms, the search text goes to
 * AutoCompleteService.GetVendors, and a small spinner shows while the lookup runs. Each result is
 * displayed by its Name.
 */
using MudBlazor;
using Cards.Documents;
using Cards.Services.Local;
using Microsoft.AspNetCore.Components;
namespace Dorririo.UI.Components
{
    public class VendorPicker : ComponentBase
    {
        [Inject]  public required AutoCompleteService autocomplete { get; set; }
        [Parameter] public businessRecord? SelectedItem     { get; set; }
        [Parameter] public EventCallback<businessRecord?> SelectedItemChanged { get; set; }
        /// <summary>
        /// Updates the local parameter first so the new choice shows at once, then raises
        /// SelectedItemChanged. A parent that ignores the event overwrites SelectedItem on its next
        /// render.
        /// </summary>
        private async Task OnSelectedItemChanged(businessRecord? value)
        {
            SelectedItem = value;
            await SelectedItemChanged.InvokeAsync(value);
        }
        private async Task<IEnumerable<businessRecord>> SearchItems(string value, CancellationToken token)
        {
            return await autocomplete.GetVendors(value, token);
        }
        protected override void BuildRenderTree(
            Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder
        )
        {
            __builder.OpenComponent<MudBlazor.MudAutocomplete<businessRecord>>(0);
            __builder.AddComponentParameter(1, "Label", "Vendor");
            __builder.AddComponentParameter(2, "Value", SelectedItem);
            __builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<businessRecord?>(this, new Func<businessRecord?, Task>(OnSelectedItemChanged)));
            // A null record and a null Name both display as an empty string, so the input never
            // receives null text.
            __builder.AddComponentParameter(4, "ToStringFunc", new System.Func<Cards.Documents.businessRecord, string>((businessRecord? c) => {
                return c?.Name ?? string.Empty;
            }));
            __builder.AddComponentParameter(5, "SearchFunc", new System.Func<string, System.Threading.CancellationToken, System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Cards.Documents.businessRecord>>
>(SearchItems));
            __builder.AddComponentParameter(6, "DebounceInterval", 300);
            __builder.AddComponentParameter(7, "ShowProgressIndicator", true);
            // Caps the dropdown at 15 entries. The token passed into SearchItems lets GetVendors
            // abandon a superseded query.
            __builder.AddComponentParameter(8, "MaxItems", (int?)15);
            __builder.AddComponentParameter(9, "Variant", Variant.Text);
            __builder.AddAttribute(10, "ProgressIndicatorTemplate", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<MudBlazor.MudProgressCircular>(11);
                __builder2.AddComponentParameter(12, "Size", Size.Small);
                __builder2.AddComponentParameter(13, "Indeterminate", true);
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
    }
}
