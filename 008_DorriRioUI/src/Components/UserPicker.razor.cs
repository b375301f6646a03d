/*
 * Searchable user selector built on MudAutocomplete, with two-way binding through SelectedItem and
 * SelectedItemChanged. After typing pauses for 300 ms, the text goes to
 * AutoCompleteService.GetUsers, and a small spinner shows while the lookup runs. The chosen
 * UserLink is stored locally and reported to the parent.
 */
using Cards.Documents;
using Cards.Services.Local;
using Microsoft.AspNetCore.Components;
using MudBlazor;
namespace Dorririo.UI.Components
{
    public class UserPicker : ComponentBase
    {
        [Inject]  public required AutoCompleteService autocomplete { get; set; }
        [Parameter] public UserLink? SelectedItem     { get; set; }
        [Parameter] public EventCallback<UserLink?> SelectedItemChanged { get; set; }
        [Parameter] public string Label { get; set; } = "User";
        [Parameter] public string? Placeholder { get; set; }
        /// <summary>
        /// Stores the pick before notifying, so this component shows it at once. A parent that does
        /// not bind the value back resets it on its next re-render, because parameters are
        /// reassigned then.
        /// </summary>
        private async Task OnSelectedItemChanged(UserLink? value)
        {
            SelectedItem = value;
            await SelectedItemChanged.InvokeAsync(value);
        }
        private async Task<IEnumerable<UserLink>> SearchItems(string value, CancellationToken token)
        {
            return await autocomplete.GetUsers(value, token);
        }
        protected override void BuildRenderTree(
            Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder
        )
        {
            __builder.OpenComponent<MudBlazor.MudAutocomplete<UserLink>>(0);
            __builder.AddComponentParameter(1, "Label", Label);
            __builder.AddComponentParameter(2, "Placeholder", Placeholder);
            __builder.AddComponentParameter(3, "Value", SelectedItem);
            __builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<UserLink?>(this, new Func<UserLink?, Task>(OnSelectedItemChanged)));
            // Falls back to Email only when DisplayName is null. A user whose DisplayName is ""
            // shows as empty, and one with neither value shows as "" rather than throwing.
            __builder.AddComponentParameter(5, "ToStringFunc", new System.Func<Cards.Documents.UserLink, string>((UserLink u) => {
                string? name = u?.DisplayName;
                if (name == null) {
                    name = u?.Email ?? string.Empty;
                }
                return name;
            }));
            // The cancellation token is forwarded so that GetUsers can stop a search that newer
            // typing has superseded.
            __builder.AddComponentParameter(6, "SearchFunc", new System.Func<string, System.Threading.CancellationToken, System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Cards.Documents.UserLink>>
>(SearchItems));
            __builder.AddComponentParameter(7, "DebounceInterval", 300);
            __builder.AddComponentParameter(8, "ShowProgressIndicator", true);
            // At most 15 matches are listed, however many GetUsers returns.
            __builder.AddComponentParameter(9, "MaxItems", (int?)15);
            __builder.AddComponentParameter(10, "Variant", Variant.Text);
            __builder.AddAttribute(11, "ProgressIndicatorTemplate", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<MudBlazor.MudProgressCircular>(12);
                __builder2.AddComponentParameter(13, "Size", Size.Small);
                __builder2.AddComponentParameter(14, "Indeterminate", true);
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
    }
}
