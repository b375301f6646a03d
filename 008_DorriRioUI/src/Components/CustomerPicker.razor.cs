/*
 * Wraps an autocomplete that searches customers by typed text through the injected autocomplete
 * service and reports the picked customer to the parent. The parent both supplies SelectedItem and
 * listens on SelectedItemChanged, which makes the picker usable with two-way binding.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cards;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Cards.Documents;
using Cards.Services.Local;

namespace Dorririo.UI.Components
{
    public class CustomerPicker : ComponentBase
    {
        [Inject] public required AutoCompleteService autocomplete { get; set; }
        [Parameter] public string Label { get; set; } = "Customer";
        [Parameter] public businessRecord? SelectedItem { get; set; }
        [Parameter] public EventCallback<businessRecord?> SelectedItemChanged { get; set; }
        [Parameter] public string? Placeholder { get; set; }

        /// <summary>
        /// Stores the choice locally first so this component's next render shows it, then notifies
        /// the parent. A cleared field arrives here as null.
        /// </summary>
        private async Task OnSelectedItemChanged(businessRecord? value)
        {
            SelectedItem = value;
            await SelectedItemChanged.InvokeAsync(value);
        }

        private async Task<IEnumerable<businessRecord>> SearchItems(string value, CancellationToken token)
        {
            return await autocomplete.GetCustomers(value, token);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudAutocomplete<businessRecord>>(0);
            builder.AddComponentParameter(1, "Label", Label);
            builder.AddComponentParameter(2, "Placeholder", Placeholder);
            builder.AddComponentParameter(3, "Value", SelectedItem);
            builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<businessRecord?>(this, OnSelectedItemChanged));
            // A null customer or a customer without a name displays as an empty string.
            builder.AddComponentParameter(5, "ToStringFunc", new Func<businessRecord?, string>(c => c?.Name ?? string.Empty));
            builder.AddComponentParameter(6, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<businessRecord>>>(SearchItems));
            // The autocomplete waits for a 300 ms pause in typing before calling SearchItems, and
            // it shows at most 15 results. Fewer keystrokes therefore reach the customer service.
            builder.AddComponentParameter(7, "DebounceInterval", 300);
            builder.AddComponentParameter(8, "ShowProgressIndicator", true);
            builder.AddComponentParameter(9, "MaxItems", (int?)15);
            builder.AddComponentParameter(10, "Variant", Variant.Text);
            builder.AddAttribute(11, "ProgressIndicatorTemplate", (RenderFragment)(progress =>
            {
                progress.OpenComponent<MudProgressCircular>(12);
                progress.AddComponentParameter(13, "Size", Size.Small);
                progress.AddComponentParameter(14, "Indeterminate", true);
                progress.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
