/*
 * Renders the reprice scope of a bid: a toolbar, a filter checkbox, and a selectable grid of
 * reprice parts, each able to expand into a nested grid of its part links. The bids view model
 * comes in as a cascading parameter, and scope items are loaded from it on initialization and
 * again by the reload button. The grid reports selection through OnRepriceSelectionChanged into
 * _selected. The post button passes that set to RePriceScope, or null when it is empty, and the
 * clear button replaces it with a new empty set. A plain double click on a part link makes its
 * parent document the view model's current item.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Dorririo.UI.Components.Grid;
using Cards.Documents;
using System.Linq;
using System.Linq.Expressions;
using MudBlazor;
using System.Collections.Generic;
using Calteto.Repository;

namespace DorriRio.Blazor.Bids
{
    public class RepriceScopePanel : ComponentBase
    {
        /// <summary>
        /// SVG markup passed as the Icon of the post-prices toolbar button.
        /// </summary>
        private const string PostPricesIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M9.5726156,17.045349 L9.5726156,20.052989 C10.458034,19.8655 10.900741,19.404588 10.900741,18.670255 10.900741,18.055708 10.458034,17.514072 9.5726156,17.045349 z M8.6116791,11.7644 C8.2210531,11.842521 7.9111576,12.009178 7.6819916,12.264371 7.4528247,12.519565 7.3382417,12.829444 7.3382416,13.194006 7.3382417,13.579401 7.4319917,13.894487 7.6194916,14.139264 7.8069916,14.384042 8.1377201,14.631423 8.6116791,14.881409 z M27.049996,11.050992 L30.999784,14.999997 31.999986,16.000002 30.999986,16.999804 27.049996,20.949013 25.635999,19.535009 28.17172,16.999996 14.999986,16.999996 14.999986,14.999997 28.171708,14.999997 25.635999,12.464994 z M8.6116791,8.9129996 L9.5726156,8.9129996 9.5726156,10.287922 C10.666366,10.31917 11.421575,10.464995 11.838241,10.725396 L11.838241,12.397176 C11.270534,11.980534 10.515325,11.756588 9.5726156,11.72534 L9.5726156,15.326696 C10.71845,15.857916 11.502303,16.373512 11.924178,16.873483 12.346053,17.373455 12.556991,17.938527 12.556991,18.568698 12.556991,19.334279 12.293969,19.974868 11.767928,20.490464 11.241887,21.006061 10.510116,21.334167 9.5726156,21.474784 L9.5726156,23.169999 8.6116791,23.169999 8.6116791,21.53728 C7.4554292,21.53728 6.5153247,21.313333 5.7913656,20.865443 L5.7913656,19.123355 C6.1090748,19.399381 6.540064,19.631139 7.0843353,19.818627 7.628606,20.006116 8.1377201,20.099862 8.6116791,20.099862 L8.6116791,16.623497 C7.3825122,16.055822 6.586939,15.532414 6.2249603,15.053275 5.862981,14.574135 5.6819918,14.006459 5.6819916,13.350247 5.6819918,12.57425 5.9580328,11.903715 6.5101166,11.338643 7.0621997,10.773572 7.7627201,10.433747 8.6116791,10.31917 z M1,0 L21,0 C21.553009,0 22.000001,0.44702148 22.000001,1 L22.000001,11 20,11 20,2 1.9999995,2 1.9999995,30 20,30 20,21 22.000001,21 22.000001,31 C22.000001,31.553009 21.553009,32 21,32 L1,32 C0.44702196,32 0,31.553009 0,31 L0,1 C0,0.44702148 0.44702196,0 1,0 z\" /></svg>";

        /// <summary>
        /// SVG markup for the clear-selection toolbar button.
        /// </summary>
        private const string ClearSelectionIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M7.1999998,0L16,8.7999997 24.799999,0 32,7.1999998 23.2,16 32,24.799999 24.799999,32 16,23.2 7.1999998,32 0,24.799999 8.7999997,16 0,7.1999998z\" /></svg>";

        /// <summary>
        /// SVG markup for the reload toolbar button.
        /// </summary>
        private const string ReloadIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M1.6819987,14.044979L9.8970004,17.370966 6.3769976,19.284967C8.2400037,22.789972 11.896001,25.193962 16.141995,25.193962 20.631998,25.193962 24.487993,22.521967 26.233004,18.687982L29.466995,18.687982C27.558001,24.216972 22.313997,28.208 16.141995,28.208 10.761998,28.208 6.0890032,25.17498 3.7130042,20.731012L0,22.747003z M16.141995,0C21.460993,1.3985937E-07,26.084002,2.9670097,28.485001,7.3259868L32,5.3049912 30.530991,14.044979 22.236994,10.916013 25.860003,8.8339815C23.983004,5.3789963 20.351999,3.0140068 16.141995,3.0140066 11.653997,3.0140068 7.7980023,5.6860031 6.0520006,9.518979L2.8189999,9.518979C4.7280031,3.9899892,9.9719973,1.3985937E-07,16.141995,0z\" /></svg>";

        /// <summary>
        /// Marked required, and used without a null check in OnInitialized and rendering, so a
        /// cascading BidsViewModel must be present.
        /// </summary>
        [CascadingParameter]
        public required DorriRio.Bids.BidsViewModel VM { get; set; }

        /// <summary>
        /// Holds the rows shown as selected. It starts empty and is replaced, not mutated, by the
        /// grid callback and by ClearSelection.
        /// </summary>
        private HashSet<DorriRio.Bids.repricePart> _selected = new();

        private void OnRepriceSelectionChanged(HashSet<DorriRio.Bids.repricePart> selected)
        {
            // Keeps the grid's own set reference; the next render passes this same set back as
            // SelectedItems.
            _selected = selected;
        }

        protected override void OnInitialized()
        {
            // The returned task is not awaited here, so the first render can happen before items
            // are loaded. BuildRenderTree treats a null ScopeRepriceItems as an empty sequence.
            VM.UpdateScopeRepriceItems();
        }

        private void OnFilterChanged(ChangeEventArgs e)
        {
            // The checkbox value can arrive as a bool or as text. A bool is used directly, text is
            // parsed, and null or unparsable text gives false. For example, "True" gives true and
            // "on" gives false.
            VM.FilterRepriceOnSelection =
                e.Value is bool b ? b :
                bool.TryParse(e.Value?.ToString(), out var c) && c;
        }

        private void PostPrices()
        {
            // An empty selection calls RePriceScope with null rather than an empty set; how null
            // is handled is up to RePriceScope.
            if (_selected.Count > 0)
                VM.RePriceScope(_selected);
            else
                VM.RePriceScope(null);
        }

        private void ClearSelection()
        {
            // The reference is replaced with a new empty set, which the grid receives as
            // SelectedItems on the next render.
            _selected = new HashSet<DorriRio.Bids.repricePart>();
        }

        /// <summary>
        /// Returning the view model's task lets the EventCallback await it before re-rendering.
        /// </summary>
        private Task Reload() => VM.UpdateScopeRepriceItems();

        private void OnPartLinkClick(DataGridRowClickEventArgs<DorriRio.Bids.partLink> args)
        {
            // Acts only on a plain double click. Detail is the click count, so 2 or more means a
            // double click, and a held Ctrl or Meta key makes the click do nothing here.
            if (!args.MouseEventArgs.CtrlKey &&
                !args.MouseEventArgs.MetaKey &&
                args.MouseEventArgs.Detail >= 2)
            {
                // The cast to IBidItem throws if the part is not one. The parent found through
                // VM.Locator becomes CurrentItem only when it is an IDocumentVM; otherwise nothing
                // changes.
                if (SOV_EX.ParentVM((IBidItem)args.Item.Part, VM.Locator) is IDocumentVM doc)
                    VM.CurrentItem = doc;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Each tool button uses seq through seq+3, so the three buttons take 3–6, 8–11 and
            // 13–16. The markup between them takes 7 and 12, keeping every sequence number unique.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "bh-toolbar");
            __builder.AddAttribute(2, "style", "margin: 8px 12px 0 12px;");
            AddToolButton(__builder, 3, PostPricesIcon, EventCallback.Factory.Create<MouseEventArgs>(this, (Action)PostPrices), "Post selected new prices");
            __builder.AddMarkupContent(7, "\r\n    ");
            AddToolButton(__builder, 8, ClearSelectionIcon, EventCallback.Factory.Create<MouseEventArgs>(this, (Action)ClearSelection), "Clear selection");
            __builder.AddMarkupContent(12, "\r\n    ");
            AddToolButton(__builder, 13, ReloadIcon, EventCallback.Factory.Create<MouseEventArgs>(this, (Func<Task>)Reload), "Reload");
            __builder.CloseElement();
            __builder.AddMarkupContent(17, "\r\n");

            __builder.OpenElement(18, "label");
            __builder.AddAttribute(19, "class", "d-flex align-center");
            __builder.AddAttribute(20, "style", "gap: 4px; padding: 4px 20px; font-size: 11px; color: #555;");
            __builder.OpenElement(21, "input");
            __builder.AddAttribute(22, "type", "checkbox");
            __builder.AddAttribute(23, "class", "bh-check");
            __builder.AddAttribute(24, "style", "margin: 0;");
            // The checked state is read from the view model on each render, and OnFilterChanged
            // writes changes back.
            __builder.AddAttribute(25, "checked", VM.FilterRepriceOnSelection);
            __builder.AddAttribute(26, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (Action<ChangeEventArgs>)OnFilterChanged));
            __builder.CloseElement();
            __builder.AddMarkupContent(27, "\r\n    Filter on Selection\r\n");
            __builder.CloseElement();
            __builder.AddMarkupContent(28, "\r\n");

            __builder.OpenElement(29, "div");
            __builder.AddAttribute(30, "class", "bh-grid");
            __builder.AddAttribute(31, "style", "margin: 0 12px;");
            __builder.OpenComponent<SylanexDataGrid<DorriRio.Bids.repricePart>>(32);
            // A null ScopeRepriceItems, for example before loading finishes, renders as an empty
            // grid.
            IEnumerable<DorriRio.Bids.repricePart> items = VM.ScopeRepriceItems ?? Enumerable.Empty<DorriRio.Bids.repricePart>();
            __builder.AddComponentParameter(33, "Items", items);
            // Selection flows both ways: _selected goes in, and the grid's changed set comes back
            // through OnRepriceSelectionChanged.
            __builder.AddComponentParameter(34, "SelectedItems", _selected);
            __builder.AddComponentParameter(35, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<DorriRio.Bids.repricePart>>(this, (Action<HashSet<DorriRio.Bids.repricePart>>)OnRepriceSelectionChanged));
            __builder.AddComponentParameter(36, "Style", "height: 100%; display: flex; flex-direction: column;");
            __builder.AddAttribute(37, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<HierarchyColumn<DorriRio.Bids.repricePart>>(38);
                // The expand button is disabled for a part whose parts list is null or empty, the
                // same case where ChildRowContent renders nothing.
                columns.AddComponentParameter(39, "ButtonDisabledFunc", new Func<DorriRio.Bids.repricePart, bool>(p => p.parts == null || !p.parts.Any()));
                columns.CloseComponent();
                columns.AddMarkupContent(40, "\r\n            ");
                columns.OpenComponent<SelectColumn<DorriRio.Bids.repricePart>>(41);
                columns.CloseComponent();
                columns.AddMarkupContent(42, "\r\n            ");
                // AddColumn uses seq to seq+3 without a format and one more with one. The columns
                // take 43–46, 48–51, 53–56, 58–62 for Price, 64–67, and 69–73 for Galv, leaving 74
                // free for ChildRowContent.
                AddColumn<DorriRio.Bids.repricePart, string>(columns, 43, p => p.type, "Type", "width: 70px;");
                columns.AddMarkupContent(47, "\r\n            ");
                AddColumn<DorriRio.Bids.repricePart, string>(columns, 48, p => p.size, "Size", "width: 90px;");
                columns.AddMarkupContent(52, "\r\n            ");
                AddColumn<DorriRio.Bids.repricePart, string>(columns, 53, p => p.grade, "Grade", "width: 90px;");
                columns.AddMarkupContent(57, "\r\n            ");
                // "0.0####" shows at least one decimal place and at most five. For example, 12
                // prints as 12.0 and 1.234567 as 1.23457, using the culture's decimal separator.
                AddColumn<DorriRio.Bids.repricePart, decimal>(columns, 58, p => p.costper, "Price", "width: 60px;", "0.0####");
                columns.AddMarkupContent(63, "\r\n            ");
                AddColumn<DorriRio.Bids.repricePart, costdesig>(columns, 64, p => p.costdesig, "Per", "width: 30px;");
                columns.AddMarkupContent(68, "\r\n            ");
                AddColumn<DorriRio.Bids.repricePart, decimal>(columns, 69, p => p.galvanize, "Galv $/#", "width: 60px;", "0.0####");
            }));
            __builder.AddAttribute(74, "ChildRowContent", (RenderFragment<CellContext<DorriRio.Bids.repricePart>>)(context => rows =>
            {
                // Parts without links return before opening anything, so only parts with links get
                // a nested grid.
                if (context.Item.parts?.Any() != true)
                    return;

                rows.OpenComponent<SylanexDataGrid<DorriRio.Bids.partLink>>(75);
                rows.AddComponentParameter(76, "Items", context.Item.parts);
                rows.AddComponentParameter(77, "Height", "auto");
                // Row clicks in every nested grid go to OnPartLinkClick, which acts only on plain
                // double clicks.
                rows.AddComponentParameter(78, "RowClick", EventCallback.Factory.Create<DataGridRowClickEventArgs<DorriRio.Bids.partLink>>(this, (Action<DataGridRowClickEventArgs<DorriRio.Bids.partLink>>)OnPartLinkClick));
                rows.AddAttribute(79, "Columns", (RenderFragment)(linkColumns =>
                {
                    // A null style adds no HeaderStyle, so these two columns use 80–82 and 84–86.
                    AddColumn<DorriRio.Bids.partLink, string>(linkColumns, 80, l => l.Price, "Price", null);
                    linkColumns.AddMarkupContent(83, "\r\n                        ");
                    AddColumn<DorriRio.Bids.partLink, string>(linkColumns, 84, l => l.Parent, "Parent", null);
                }));
                rows.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
            // A fixed 12px spacer follows the grid; flex: 0 0 12px stops it growing or shrinking
            // inside a flex container.
            __builder.AddMarkupContent(87, "\r\n<div style=\"height: 12px; flex: 0 0 12px;\"></div>");
        }

        private static void AddToolButton(RenderTreeBuilder builder, int seq, string icon, EventCallback<MouseEventArgs> onClick, string title)
        {
            builder.OpenComponent<MudIconButton>(seq);
            // Parameters take seq+1 to seq+3, so each caller reserves four sequence numbers per
            // button.
            builder.AddComponentParameter(seq + 1, "Icon", icon);
            builder.AddComponentParameter(seq + 2, "OnClick", onClick);
            builder.AddComponentParameter(seq + 3, "Title", title);
            builder.CloseComponent();
        }

        /// <summary>
        /// Adds a PropertyColumn with Property and Title, then Format and HeaderStyle only when
        /// non-null. next advances after Format, so HeaderStyle lands on seq+3 without a format or
        /// seq+4 with one.
        /// </summary>
        private static void AddColumn<TItem, TProperty>(RenderTreeBuilder builder, int seq, Expression<Func<TItem, TProperty>> property, string title, string style, string format = null)
        {
            builder.OpenComponent<PropertyColumn<TItem, TProperty>>(seq);
            builder.AddComponentParameter(seq + 1, "Property", property);
            builder.AddComponentParameter(seq + 2, "Title", title);
            var next = seq + 3;
            if (format != null)
                builder.AddComponentParameter(next++, "Format", format);
            if (style != null)
                builder.AddComponentParameter(next, "HeaderStyle", style);
            builder.CloseComponent();
        }
    }
}
