/*
 * A routed Blazor page for importing billing rows, with its UI built by hand through a
 * RenderTreeBuilder rather than Razor markup. The view model is loaded once on initialization and
 * again on each Refresh, and the Import button hands off to the view model. All displayed state is
 * read from the view model at render time: busy flag, title, overwrite switch, status text,
 * imported rows and result messages. Rows appear in a grid whose columns come from the first row's
 * keys, and results appear in a list under a second tab.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages;

/// <summary>
/// Only authenticated users reach this page, and VM comes from the generic base class.
/// </summary>
[Authorize]
[Route("/jobs/import-billings")]
public class ImportBillingsPage :
   InjectedViewModelComponentBase<ImportBillingViewModel>
{
   /// <summary>
   /// Raw SVG markup passed directly as MudBlazor icon parameters, so no icon package lookup is
   /// involved.
   /// </summary>
   private const string UploadIcon =
      "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M5,10h4v6h6v-6h4l-7-7L5,10z\"/></g>";

   private const string RefreshIcon =
      "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

   /// <summary>
   /// Columns are taken from the first row only, so keys present only in later rows get no column,
   /// and empty data yields an empty list instead of null.
   /// </summary>
   private IReadOnlyList<string> PreviewKeys => VM.Data.FirstOrDefault()?.Keys.ToList() ?? new List<string>();
   /// <summary>
   /// The view model is loaded once here, and Refresh repeats the same call later.
   /// </summary>
   protected override async Task OnInitializedAsync()
   {
      await VM.LoadAsync();
   }

   private Task Import() => VM.ImportItemsAsync();

   private Task Save() => VM.SaveAsync();

   private Task Refresh() => VM.LoadAsync();

   /// <summary>
   /// Each sequence number is a fixed literal tied to its position in the code, which lets Blazor's
   /// diff match frames between renders. Code inside loops reuses the same numbers on every
   /// iteration by design.
   /// </summary>
   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenComponent<PageTitle>(0);
      builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Import Billings")));
      builder.CloseComponent();

      // The view model is cascaded so child components such as the grid columns can reach it
      // without explicit parameters.
      builder.OpenComponent<CascadingValue<ImportBillingViewModel>>(3);
      builder.AddComponentParameter(4, "Value", VM);
      // Because the value is fixed, descendants get the view model once and do not subscribe to
      // change notifications. Re-rendering is driven by this page.
      builder.AddComponentParameter(5, "IsFixed", true);
      builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
      {
         content.OpenComponent<MudToolBar>(7);
         content.AddComponentParameter(8, "Dense", true);
         content.AddComponentParameter(9, "Style", "background-color: var(--mud-palette-surface);");
         content.AddAttribute(10, "ChildContent", (RenderFragment)(toolbar =>
         {
            toolbar.OpenComponent<MudButton>(11);
            toolbar.AddComponentParameter(12, "StartIcon", UploadIcon);
            toolbar.AddComponentParameter(13, "Variant", Variant.Text);
            toolbar.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Import));
            // EventCallback created with this as receiver re-renders the page after the handler
            // runs, so IsBusy set by the view model disables both buttons while work is in
            // progress.
            toolbar.AddComponentParameter(15, "Disabled", VM.IsBusy);
            toolbar.AddAttribute(16, "ChildContent", (RenderFragment)(button => button.AddContent(17, "Import")));
            toolbar.CloseComponent();

            toolbar.OpenComponent<MudIconButton>(18);
            toolbar.AddComponentParameter(19, "Icon", RefreshIcon);
            toolbar.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Refresh));
            toolbar.AddComponentParameter(21, "Title", "Refresh");
            toolbar.AddComponentParameter(22, "Disabled", VM.IsBusy);
            toolbar.CloseComponent();

            toolbar.OpenComponent<MudSpacer>(23);
            toolbar.CloseComponent();

            // The spinner is only emitted while busy. The spacer before it pushes it to the right
            // end of the toolbar.
            if (VM.IsBusy)
            {
               toolbar.OpenComponent<MudProgressCircular>(24);
               toolbar.AddComponentParameter(25, "Indeterminate", true);
               toolbar.AddComponentParameter(26, "Size", Size.Small);
               toolbar.AddComponentParameter(27, "Class", "mr-2");
               toolbar.CloseComponent();
            }
         }));
         content.CloseComponent();

         content.OpenComponent<MudPaper>(28);
         content.AddComponentParameter(29, "Class", "pa-4 ma-2");
         content.AddAttribute(30, "ChildContent", (RenderFragment)(paper =>
         {
            paper.OpenComponent<MudText>(31);
            paper.AddComponentParameter(32, "Typo", Typo.h6);
            paper.AddComponentParameter(33, "Class", "mb-3");
            paper.AddAttribute(34, "ChildContent", (RenderFragment)(text => text.AddContent(35, VM.Title)));
            paper.CloseComponent();

            paper.OpenComponent<MudStack>(36);
            paper.AddComponentParameter(37, "Spacing", 3);
            paper.AddAttribute(38, "ChildContent", (RenderFragment)(stack =>
            {
               stack.OpenComponent<MudSwitch<bool>>(39);
               stack.AddComponentParameter(40, "Label", "Overwrite existing billings");
               stack.AddComponentParameter(41, "Color", Color.Primary);
               stack.AddComponentParameter(42, "Disabled", VM.IsBusy);
               stack.AddComponentParameter(43, "Value", VM.OverwriteExisting);
               // Manual two-way binding: the switch reports its new value, the setter writes it
               // back to the view model, and the callback's re-render shows the change.
               stack.AddComponentParameter(44, "ValueChanged",
                  EventCallback.Factory.Create<bool>(this, (bool value) => VM.OverwriteExisting = value));
               stack.CloseComponent();

               // The alert is omitted for null, empty or whitespace-only status text.
               if (!string.IsNullOrWhiteSpace(VM.ImportStatus))
               {
                  stack.OpenComponent<MudAlert>(45);
                  stack.AddComponentParameter(46, "Severity", Severity.Info);
                  stack.AddComponentParameter(47, "Dense", true);
                  stack.AddAttribute(48, "ChildContent", (RenderFragment)(alert => alert.AddContent(49, VM.ImportStatus)));
                  stack.CloseComponent();
               }

               stack.OpenComponent<MudTabs>(50);
               stack.AddAttribute(51, "ChildContent", (RenderFragment)(tabs =>
               {
                  tabs.OpenComponent<MudTabPanel>(52);
                  // The tab header shows the row count, for example three loaded rows give "Data
                  // (3)".
                  tabs.AddComponentParameter(53, "Text", $"Data ({VM.Data.Count})");
                  tabs.AddAttribute(54, "ChildContent", (RenderFragment)(dataTab =>
                  {
                     // With no rows the grid is skipped entirely, so PreviewKeys is only evaluated
                     // when at least one row exists.
                     if (VM.Data.Count == 0)
                     {
                        dataTab.OpenComponent<MudText>(55);
                        dataTab.AddComponentParameter(56, "Typo", Typo.body2);
                        dataTab.AddComponentParameter(57, "Class", "mud-text-secondary pa-2");
                        dataTab.AddAttribute(58, "ChildContent", (RenderFragment)(text =>
                           text.AddContent(59, "No import data loaded. File open/mapping is not yet wired in Blazor.")));
                        dataTab.CloseComponent();
                        return;
                     }

                     dataTab.OpenComponent<SylanexDataGrid<Dictionary<string, string>>>(60);
                     dataTab.AddComponentParameter(61, "Items", VM.Data);
                     dataTab.AddComponentParameter(62, "Height", "calc(100vh - 320px)");
                     dataTab.AddAttribute(63, "Columns", (RenderFragment)(columns =>
                     {
                        // One non-sortable template column is created per key of the first row,
                        // titled with the key itself.
                        foreach (var key in PreviewKeys)
                        {
                           columns.OpenComponent<TemplateColumn<Dictionary<string, string>>>(64);
                           columns.AddComponentParameter(65, "Title", key);
                           columns.AddComponentParameter(66, "Sortable", (bool?)false);
                           // A row lacking the column's key renders null content, which shows as
                           // an empty cell instead of throwing.
                           columns.AddAttribute(67, "CellTemplate", (RenderFragment<CellContext<Dictionary<string, string>>>)(context => cell =>
                              cell.AddContent(68, context.Item.TryGetValue(key, out var value) ? value : null)));
                           columns.CloseComponent();
                        }
                     }));
                     dataTab.SetKey(string.Join('\u001F', PreviewKeys));
                     dataTab.CloseComponent();
                  }));
                  tabs.CloseComponent();

                  tabs.OpenComponent<MudTabPanel>(69);
                  tabs.AddComponentParameter(70, "Text", $"Results ({VM.Results.Count})");
                  tabs.AddAttribute(71, "ChildContent", (RenderFragment)(resultsTab =>
                  {
                     // Same empty-state pattern as the data tab: a hint replaces the list until
                     // results exist.
                     if (VM.Results.Count == 0)
                     {
                        resultsTab.OpenComponent<MudText>(72);
                        resultsTab.AddComponentParameter(73, "Typo", Typo.body2);
                        resultsTab.AddComponentParameter(74, "Class", "mud-text-secondary pa-2");
                        resultsTab.AddAttribute(75, "ChildContent", (RenderFragment)(text => text.AddContent(76, "No import results yet.")));
                        resultsTab.CloseComponent();
                        return;
                     }

                     resultsTab.OpenComponent<MudList<string>>(77);
                     resultsTab.AddComponentParameter(78, "Dense", true);
                     resultsTab.AddAttribute(79, "ChildContent", (RenderFragment)(list =>
                     {
                        // Each result string becomes one list item, in the view model's order.
                        foreach (var result in VM.Results)
                        {
                           list.OpenComponent<MudListItem<string>>(80);
                           list.AddAttribute(81, "ChildContent", (RenderFragment)(item => item.AddContent(82, result)));
                           list.CloseComponent();
                        }
                     }));
                     resultsTab.CloseComponent();
                  }));
                  tabs.CloseComponent();
               }));
               stack.CloseComponent();
            }));
            paper.CloseComponent();
         }));
         content.CloseComponent();
      }));
      builder.CloseComponent();
   }
}
