/*
 * Emits an inline style block for MudBlazor data grids. Rows that carry the
 * sc-datagrid-row-selected class get a vertical gradient background, and the same gradient is kept
 * on hover. The cells inside a selected row have their own backgrounds cleared so that the row's
 * colours show through them.
 */
using Microsoft.AspNetCore.Components.Rendering;

namespace Calteto.Blazor;

public class DataGridSelectionStyle : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "style");
        __builder.AddMarkupContent(1, "\r\n    .mud-data-grid .mud-table-row.");
        __builder.AddContent(2, "sc-datagrid-row-selected");
        __builder.AddMarkupContent(3, " {\r\n        background-color: ");
        __builder.AddContent(4, "#FDD3A8");
        __builder.AddMarkupContent(5, " !important;\r\n        background-image: linear-gradient(to bottom, ");
        __builder.AddContent(6, "#FDD3A8");
        __builder.AddContent(7, " 0%, ");
        __builder.AddContent(8, "#FCE79F");
        __builder.AddMarkupContent(9, " 100%) !important;\r\n    }\r\n\r\n    .mud-data-grid .mud-table-row.");
        __builder.AddContent(10, "sc-datagrid-row-selected");
        // Cells of a selected row, hovered or not, get a transparent colour and no image.
        // Otherwise the cells' own backgrounds would paint over the row gradient.
        __builder.AddMarkupContent(11, " > .mud-table-cell,\r\n    .mud-data-grid .mud-table-row.");
        __builder.AddContent(12, "sc-datagrid-row-selected");
        __builder.AddMarkupContent(13, ":hover > .mud-table-cell {\r\n        background-color: transparent !important;\r\n        background-image: none !important;\r\n    }\r\n\r\n    .mud-data-grid .mud-table-row.");
        __builder.AddContent(14, "sc-datagrid-row-selected");
        // The hover rule repeats the gradient with !important, so the grid's hover highlight does
        // not replace the selected colours.
        __builder.AddMarkupContent(15, ":hover {\r\n        background-color: ");
        __builder.AddContent(16, "#FDD3A8");
        __builder.AddMarkupContent(17, " !important;\r\n        background-image: linear-gradient(to bottom, ");
        __builder.AddContent(18, "#FDD3A8");
        __builder.AddContent(19, " 0%, ");
        __builder.AddContent(20, "#FCE79F");
        __builder.AddMarkupContent(21, " 100%) !important;\r\n    }\r\n");
        __builder.CloseElement();
    }
}
