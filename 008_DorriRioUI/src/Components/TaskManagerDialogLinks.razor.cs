/*
 * Renders two text buttons that open MudBlazor dialogs for one task row: one for glue links and
 * one for attachments. Each handler shows its dialog with the row as its Item parameter and a
 * heading built from the row's description. It then waits until the dialog closes and raises
 * Changed so the parent can reload. The static Options helper builds dialog settings in which
 * backdrop clicks depend on TaskLinkDraft.AllowBackdrop.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using DorriRio.Blazor;
using Dorririo.UI.Tasks;
namespace Dorririo.UI.Components
{
    public class TaskManagerDialogLinks : ComponentBase
    {
        /// <summary>
        /// Heading and both dialogs dereference Item without a null check.
        /// </summary>
        [Parameter][EditorRequired] public required ITaskRow Item { get; set; }
        [Parameter] public EventCallback Changed { get; set; }
        [Inject] private IDialogService DialogService { get; set; } = null!;
        private async System.Threading.Tasks.Task OpenGlue()
        {
            // The inner await yields the dialog reference once the dialog is shown. The outer
            // await on Result suspends until the user closes it by any means, and the result
            // itself is discarded.
            await (await DialogService.ShowAsync<TaskGlueDialog>(
                                Heading,
                                new DialogParameters<TaskGlueDialog>
                                {
                                    { dialog => dialog.Item, Item }
                                },
                                TaskGlueDialog.Options())).Result;
            // Raised after every close, cancels included, so the parent refreshes even when
            // nothing changed. With no delegate bound, this completes without effect.
            await Changed.InvokeAsync();
        }
        private async System.Threading.Tasks.Task OpenAttachments()
        {
            await (await DialogService.ShowAsync<TaskAttachDialog>(
                                Heading,
                                new DialogParameters<TaskAttachDialog>
                                {
                                    { dialog => dialog.Item, Item }
                                },
                                TaskAttachDialog.Options())).Result;
            await Changed.InvokeAsync();
        }
        private string Heading
        {
            get
            {
                // A null Description concatenates as empty, giving just "Task - ".
                return "Task - " + Item.Description;
            }
        }
        /// <summary>
        /// Only the backdrop setting depends on hasUnsavedChanges, through
        /// TaskLinkDraft.AllowBackdrop. Escape and the close button stay enabled whatever it
        /// returns, and the dialog spans full width up to the medium size.
        /// </summary>
        public static DialogOptions Options(bool hasUnsavedChanges)
        {
            return new DialogOptions
            {
                BackdropClick = TaskLinkDraft.AllowBackdrop(hasUnsavedChanges),
                CloseOnEscapeKey = true,
                CloseButton = true,
                FullWidth = true,
                MaxWidth = MaxWidth.Medium
            };
        }
        protected override void BuildRenderTree(
            Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder
        )
        {
            __builder.OpenComponent<MudBlazor.MudStack>(0);
            __builder.AddComponentParameter(1, "Row", true);
            __builder.AddComponentParameter(2, "Spacing", 1);
            __builder.AddComponentParameter(3, "Class", "task-dialog-links");
            __builder.AddAttribute(4, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<MudBlazor.MudButton>(5);
                __builder2.AddComponentParameter(6, "Variant", Variant.Text);
                __builder2.AddComponentParameter(7, "Color", Color.Default);
                // title and AriaLabel carry the same text, giving a hover hint and an accessible
                // name that are fuller than the short caption.
                __builder2.AddComponentParameter(8, "title", "Glued to");
                __builder2.AddComponentParameter(9, "AriaLabel", "Glued to");
                __builder2.AddComponentParameter(10, "Class", "task-dialog-link");
                __builder2.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenGlue));
                __builder2.AddAttribute(12, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(13, "Glue");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(14, "\r\n    ");
                __builder2.OpenComponent<MudBlazor.MudButton>(15);
                __builder2.AddComponentParameter(16, "Variant", Variant.Text);
                __builder2.AddComponentParameter(17, "Color", Color.Default);
                __builder2.AddComponentParameter(18, "title", "Attachments");
                __builder2.AddComponentParameter(19, "AriaLabel", "Attachments");
                __builder2.AddComponentParameter(20, "Class", "task-dialog-link");
                __builder2.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAttachments));
                __builder2.AddAttribute(22, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(23, "Attachments");
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
    }
}
