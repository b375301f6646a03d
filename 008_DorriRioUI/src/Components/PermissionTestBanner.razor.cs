/*
 * Shows a warning strip while a permission-test override is active, naming the user being viewed
 * as and offering a button to leave test mode. All state comes from the injected
 * PermissionTestViewModel: HasOverride decides whether anything renders, OverrideDisplayName and
 * OverrideEmail fill the message, and ClearOverride ends the override. When HasOverride is false
 * the component outputs nothing at all, so it can stay in a layout permanently.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.ViewModels;
namespace Dorririo.UI.Components
{
    public class PermissionTestBanner : InjectedViewModelComponentBase<PermissionTestViewModel>
    {
        /// <summary>
        /// Alias that every read below goes through; it returns VM unchanged.
        /// </summary>
        private PermissionTestViewModel ViewModel { get { return VM; } }
        protected override void BuildRenderTree(
            Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder
        )
        {
            if (ViewModel.HasOverride) {
                __builder.OpenComponent<MudBlazor.MudAlert>(0);
                __builder.AddComponentParameter(1, "Severity", Severity.Warning);
                // Zero margin and square corners make the alert run edge to edge as a bar rather
                // than a floating card.
                __builder.AddComponentParameter(2, "Class", "ma-0 rounded-0");
                __builder.AddComponentParameter(3, "Dense", true);
                __builder.AddComponentParameter(4, "NoIcon", false);
                __builder.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.OpenComponent<MudBlazor.MudStack>(6);
                    __builder2.AddComponentParameter(7, "Row", true);
                    __builder2.AddComponentParameter(8, "AlignItems", (AlignItems?)AlignItems.Center);
                    // SpaceBetween puts the message at the left end and the exit button at the
                    // right end of the row.
                    __builder2.AddComponentParameter(9, "Justify", (Justify?)Justify.SpaceBetween);
                    __builder2.AddAttribute(10, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        __builder3.OpenComponent<MudBlazor.MudText>(11);
                        __builder3.AddComponentParameter(12, "Typo", Typo.body2);
                        __builder3.AddAttribute(13, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                            __builder4.AddMarkupContent(14, "\r\n                Permission test mode: viewing as ");
                            // Name and email are added as text content, so any markup characters
                            // in them are encoded, not rendered.
                            __builder4.AddContent(15, ViewModel.OverrideDisplayName);
                            __builder4.AddContent(16, " (");
                            __builder4.AddContent(17, ViewModel.OverrideEmail);
                            __builder4.AddMarkupContent(18, ")\r\n            ");
                        }
                        ));
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(19, "\r\n            ");
                        __builder3.OpenComponent<MudBlazor.MudButton>(20);
                        __builder3.AddComponentParameter(21, "Size", Size.Small);
                        __builder3.AddComponentParameter(22, "Variant", Variant.Outlined);
                        // Because the callback is bound with this as receiver, the component
                        // re-renders after ClearOverride returns, so the banner reads HasOverride
                        // again and disappears once the override is cleared.
                        __builder3.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(ViewModel.ClearOverride)));
                        __builder3.AddAttribute(24, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                            __builder4.AddMarkupContent(25, "\r\n                Exit Test Mode\r\n            ");
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                }
                ));
                __builder.CloseComponent();
            }
        }
    }
}
