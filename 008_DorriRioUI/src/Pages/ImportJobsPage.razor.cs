/*
 * Renders an authorized page that loads import preview rows from the injected view model and
 * offers Import and Refresh buttons. It also renders an overwrite switch, an optional status alert
 * and a grid that previews the loaded rows. The markup is built by hand through a chain of render
 * fragments: BuildRenderTree cascades the view model, RenderBody splits into toolbar and paper,
 * and the paper content leads to the import section and its dynamic columns. Every control reads
 * busy state, status and data straight from the view model on each render, so the page keeps no
 * state of its own.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages;

[Route("/jobs/import")]
[Authorize]
public class ImportJobsPage : InjectedViewModelComponentBase<ImportJobViewModel>
{
    /// <summary>
    /// Raw SVG markup for the toolbar icons, passed as strings to the buttons' icon parameters.
    /// </summary>
    private const string UploadIcon =
        "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M5,10h4v6h6v-6h4l-7-7L5,10z\"/></g>";

    private const string RefreshIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

    /// <summary>
    /// Column names come from the first row only and are recomputed on every access. An empty Data
    /// yields an empty list rather than null, so later joins and loops still work.
    /// </summary>
    private IReadOnlyList<string> PreviewKeys =>
        VM.Data.FirstOrDefault()?.Keys.ToList() ?? new List<string>();

    /// <summary>
    /// Starts the first load when the component initializes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await VM.LoadAsync();
    }

    private Task Import() => VM.ImportItemsAsync();

    private Task Save() => VM.SaveAsync();

    private Task Refresh() => VM.LoadAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Import Jobs")));
        builder.CloseComponent();

        builder.OpenComponent<CascadingValue<ImportJobViewModel>>(3);
        builder.AddComponentParameter(4, "Value", VM);
        // With IsFixed set, descendants get the view model once and do not subscribe to changes of
        // the cascaded value. This is enough because the same instance is always passed.
        builder.AddComponentParameter(5, "IsFixed", true);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderBody);
        builder.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudToolBar>(0);
        builder.AddComponentParameter(1, "Dense", true);
        builder.AddComponentParameter(2, "Style", "background-color: var(--mud-palette-surface);");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderToolbarItems);
        builder.CloseComponent();

        builder.OpenComponent<MudPaper>(4);
        builder.AddComponentParameter(5, "Class", "pa-4 ma-2");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderPaperContent);
        builder.CloseComponent();
    }

    private void RenderToolbarItems(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "StartIcon", UploadIcon);
        builder.AddComponentParameter(2, "Variant", Variant.Text);
        // Creating the callback with this as receiver makes the page re-render after the handler,
        // so the busy flag and data refresh once the import finishes.
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Import));
        // Import and Refresh are both disabled while the view model reports busy, which keeps them
        // from being started again during a run.
        builder.AddComponentParameter(4, "Disabled", VM.IsBusy);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, "Import")));
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(7);
        builder.AddComponentParameter(8, "Icon", RefreshIcon);
        builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Refresh));
        builder.AddComponentParameter(10, "Title", "Refresh");
        builder.AddComponentParameter(11, "Disabled", VM.IsBusy);
        builder.CloseComponent();

        builder.OpenComponent<MudSpacer>(12);
        builder.CloseComponent();

        // The spinner exists only while busy, and the spacer pushes it to the right edge of the
        // toolbar.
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
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(4, VM.Title)));
        builder.CloseComponent();

        builder.OpenComponent<MudStack>(5);
        builder.AddComponentParameter(6, "Spacing", 3);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderImportSection);
        builder.CloseComponent();
    }

    private void RenderImportSection(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSwitch<bool>>(0);
        builder.AddComponentParameter(1, "Label", "Overwrite existing");
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "Disabled", VM.IsBusy);
        builder.AddComponentParameter(4, "Value", VM.OverwriteExisting);
        builder.AddComponentParameter(5, "ValueChanged",
            EventCallback.Factory.Create<bool>(this, value => VM.OverwriteExisting = value));
        builder.CloseComponent();

        // The alert is skipped for null, empty or whitespace-only status text.
        if (!string.IsNullOrWhiteSpace(VM.ImportStatus))
        {
            builder.OpenComponent<MudAlert>(6);
            builder.AddComponentParameter(7, "Severity", Severity.Info);
            builder.AddComponentParameter(8, "Dense", true);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(alert => alert.AddContent(10, VM.ImportStatus)));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudText>(11);
        builder.AddComponentParameter(12, "Typo", Typo.subtitle2);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(text =>
        {
            text.AddContent(14, "Preview data (");
            text.AddContent(15, VM.Data.Count);
            text.AddContent(16, " rows)");
        }));
        builder.CloseComponent();

        if (VM.Data.Count == 0)
        {
            builder.OpenComponent<MudText>(17);
            builder.AddComponentParameter(18, "Typo", Typo.body2);
            builder.AddComponentParameter(19, "Class", "mud-text-secondary");
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(text => text.AddContent(21,
                "No import data loaded. File open/mapping is not yet wired in Blazor; use Import once data is available on the view model.")));
            builder.CloseComponent();
            // With no rows there are no keys to build columns from, so the method stops before the
            // grid is created.
            return;
        }

        builder.OpenComponent<SylanexDataGrid<Dictionary<string, string>>>(22);
        builder.AddComponentParameter(23, "Items", VM.Data);
        builder.AddComponentParameter(24, "Height", "calc(100vh - 280px)");
        builder.AddAttribute(25, "Columns", (RenderFragment)RenderPreviewColumns);
        // The key changes whenever the column set changes, which makes the grid be recreated
        // instead of diffed against its old columns. Joining with the unit separator character
        // keeps ["ab","c"] and ["a","bc"] distinct, unlike plain concatenation.
        builder.SetKey(string.Join('\u001F', PreviewKeys));
        builder.CloseComponent();
    }

    private void RenderPreviewColumns(RenderTreeBuilder builder)
    {
        // Each iteration reuses the same sequence numbers, as a loop inside one fragment does.
        // This emits one column per key, for example two columns for keys Id and Name.
        foreach (var key in PreviewKeys)
        {
            builder.OpenComponent<TemplateColumn<Dictionary<string, string>>>(0);
            builder.AddComponentParameter(1, "Title", key);
            builder.AddComponentParameter(2, "Sortable", (bool?)false);
            // A row that lacks a key from the first row renders an empty cell instead of throwing.
            builder.AddAttribute(3, "CellTemplate", (RenderFragment<CellContext<Dictionary<string, string>>>)(context => cell =>
                cell.AddContent(4, context.Item.TryGetValue(key, out var value) ? value : null)));
            builder.CloseComponent();
        }
    }
}
