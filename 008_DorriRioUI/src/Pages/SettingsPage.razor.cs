/*
 * Renders an authorized settings page at /settings that loads values through VM when it starts.
 * The page lets the user edit a search folder path and toggle whether reports open after export.
 * BuildRenderTree cascades VM as a fixed value and nests render fragments for the toolbar, the
 * titled paper and the field stack. Each field reads its current value from VM at render time and
 * writes edits straight back through its ValueChanged callback. Save and Refresh forward to
 * VM.SaveAsync and VM.LoadAsync, and both buttons are disabled while VM.IsBusy is true.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.ViewModels;
using Dorririo.UI.Components;

namespace Dorririo.UI.Pages;

[Authorize]
[Route("/settings")]
public class SettingsPage : InjectedViewModelComponentBase<LocalSettingsViewModel>
{
    /// <summary>
    /// Same icon markup that ScopesPage declares; the two copies are independent.
    /// </summary>
    private const string SaveIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>";
    private const string RefreshIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

    /// <summary>
    /// Called by Blazor when the component is first initialised.
    /// Kick off the data load as early as possible.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // If the load does not finish at once, Blazor renders while this await is pending and
        // again afterwards. The fields first show whatever VM holds before loading ends.
        await VM.LoadAsync();
    }

    private Task Save() => VM.SaveAsync();
    private Task Refresh() => VM.LoadAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Settings")));
        builder.CloseComponent();
        builder.AddMarkupContent(2, "\r\n\r\n");
        // IsFixed true gives descendants VM without change tracking, so replacing the instance
        // would not reach them.
        builder.OpenComponent<CascadingValue<LocalSettingsViewModel>>(3);
        builder.AddComponentParameter(4, "Value", VM);
        builder.AddComponentParameter(5, "IsFixed", true);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderBody);
        builder.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudToolBar>(0);
        builder.AddComponentParameter(1, "Dense", true);
        builder.AddComponentParameter(2, "Style", "background-color: var(--mud-palette-surface);");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderToolBarItems);
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n\r\n    ");
        builder.OpenComponent<MudPaper>(5);
        builder.AddComponentParameter(6, "Class", "pa-4 ma-2");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderPaperContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Frame numbers restart at 0 here because this fragment has its own builder. They must stay
    /// constant literals for Blazor's diff.
    /// </summary>
    private void RenderToolBarItems(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", SaveIcon);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        builder.AddComponentParameter(3, "Title", "Save");
        // Save here depends only on IsBusy, with no loaded check. Refresh below uses the same
        // condition, so while IsBusy is true neither a save nor a reload can be started from the
        // toolbar.
        builder.AddComponentParameter(4, "Disabled", VM.IsBusy);
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\r\n        ");
        builder.OpenComponent<MudIconButton>(6);
        builder.AddComponentParameter(7, "Icon", RefreshIcon);
        builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Refresh));
        builder.AddComponentParameter(9, "Title", "Refresh");
        builder.AddComponentParameter(10, "Disabled", VM.IsBusy);
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\r\n        ");
        builder.OpenComponent<MudSpacer>(12);
        builder.CloseComponent();
        // The spinner keeps fixed sequence numbers 13 to 16, so the diff adds or removes only this
        // component as IsBusy changes.
        if (VM.IsBusy)
        {
            builder.OpenComponent<MudProgressCircular>(13);
            builder.AddComponentParameter(14, "Indeterminate", true);
            builder.AddComponentParameter(15, "Size", Size.Small);
            builder.AddComponentParameter(16, "Class", "mr-2");
            builder.CloseComponent();
        }
    }

    private void RenderPaperContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddComponentParameter(2, "Class", "mb-3");
        // The heading comes from VM.Title rather than a literal, so it shows whatever VM returns
        // at each render.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, VM.Title)));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n        ");
        builder.OpenComponent<MudStack>(5);
        // Spacing 3 sets the gap between the two fields, and the 640px cap keeps them from
        // stretching across wide windows.
        builder.AddComponentParameter(6, "Spacing", 3);
        builder.AddComponentParameter(7, "Style", "max-width: 640px;");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderSettingsFields);
        builder.CloseComponent();
    }

    private void RenderSettingsFields(RenderTreeBuilder builder)
    {
        // Immediate makes the field raise ValueChanged on every keystroke rather than on blur.
        // VM.SearchFolderLocation therefore follows typing as it happens.
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", "Search Path");
        builder.AddComponentParameter(2, "HelperText", "Folder used when locating bid/job documents on disk");
        builder.AddComponentParameter(3, "Immediate", true);
        builder.AddComponentParameter(4, "Variant", Variant.Outlined);
        builder.AddComponentParameter(5, "Value", VM.SearchFolderLocation);
        // Value plus ValueChanged forms a hand-written two-way binding. The lambda stores the edit
        // in VM, with this page as the callback receiver, and the next render reads it back as
        // Value.
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, value => VM.SearchFolderLocation = value));
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\r\n            ");
        builder.OpenComponent<MudSwitch<bool>>(8);
        builder.AddComponentParameter(9, "Label", "Open reports after export");
        builder.AddComponentParameter(10, "Color", Color.Primary);
        // The switch follows the same pattern. Each toggle writes the new bool into
        // VM.OpenReportsAfterExport, and that value becomes Value on the following render.
        builder.AddComponentParameter(11, "Value", VM.OpenReportsAfterExport);
        builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => VM.OpenReportsAfterExport = value));
        builder.CloseComponent();
    }
}
