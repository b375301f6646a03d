/*
 * Renders one grid row, header or data, as a div holding a TCellContainer for each grid column,
 * and cascades itself as IViewRow so nested cells can reach it. Cells register through AddCell,
 * and each assignment of Item is passed to every registered cell through UpdateState. A click
 * hands selection to the grid along with the Shift state. The grid keeps the selection, and
 * Selected reads it back to set the tselected class.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor.Utilities;

namespace Calteto.Blazor;

public class TEditRow: TEditComponentBase, IEditRow, IViewRow
{
    #region Cascading and Injected

	[CascadingParameter]
	public TEditGrid Grid { get; set; } = null!;

	[CascadingParameter]
	public TWidthPanel WidthPanel { get; set; } = null!;

    #endregion

    #region Parameters

	[Parameter]
	public bool Border { get; set; } = true;

	[Parameter]
	public object Item
	{
		get => _item;
		// Cells registered before the assignment get the new item at once; a cell added later sees
		// it only on the next assignment.
		set
		{
			_item = value;
			StateHasChanged();
			foreach(ITCell c in Cells)
				c.UpdateState(_item);
		}
	}

	[Parameter]
	public bool IsExpanded { get; set; }

	[Parameter]
	public RenderFragment<IEditRow>? ExpandedContent { get; set; }

	[Parameter]
	public bool IsHeader { get; set; }

	#endregion

	#region Fields

	private object _item = null!;

	#endregion

	#region Properties

	/// <summary>
	/// This list is never cleared, so a cell that calls AddCell twice is listed twice and updated
	/// twice.
	/// </summary>
	private List<ITCell> Cells { get; set; } = new();

	public bool Selected => Grid.IsSelected(this);

	public string Class
	{
		get
		{
			// Header and data classes exclude each other, while tselected combines with either;
			// for example, a selected data row yields "teditrow tselected".
			return new CssBuilder().AddClass("theaderrow", IsHeader)
								   .AddClass("teditrow", !IsHeader)
								   .AddClass("tselected", Selected)
								   .Build();
		}
	}

	#endregion

	#region Events

	private void selectrow(MouseEventArgs e)
	{
		// StateHasChanged re-renders this row so Class picks up the grid's new answer for
		// Selected.
		Grid.SelectRow(this, e.ShiftKey);
		StateHasChanged();
	}

	#endregion

	#region Methods

	/// <summary>
	/// The row keeps no selection flag of its own, so re-rendering is enough for Class to drop
	/// tselected once the grid stops reporting it as selected.
	/// </summary>
	public void UnSelect()
	{
		StateHasChanged();
	}

	public void AddCell(ITCell cell)
	{
		Cells.Add(cell);
	}

	#endregion

	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
		__builder.OpenComponent<Microsoft.AspNetCore.Components.CascadingValue<Calteto.Blazor.IViewRow>>(0);
		__builder.AddComponentParameter(1, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Calteto.Blazor.IViewRow>(((Calteto.Blazor.IViewRow)(this))));
		__builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
			__builder2.OpenElement(3, "div");
			__builder2.AddAttribute(4, "class", Class);
			__builder2.AddAttribute(5, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, selectrow));
			foreach (var col in Grid.ColumnList)
			{
				__builder2.OpenComponent<Calteto.Blazor.TCellContainer>(6);
				__builder2.AddComponentParameter(7, "Border", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(Border));
				__builder2.AddComponentParameter(8, "IsHeader", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(IsHeader));
				__builder2.AddComponentParameter(9, "Column", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Calteto.Blazor.TEditColumn>(col));
				__builder2.AddAttribute(10, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
					// Data rows show a TCell only when the column needs one. Otherwise the
					// ContentTemplate is rendered with a CellContext whose first argument is null,
					// or nothing is rendered if there is no template.
					if (IsHeader)
					{
						__builder3.OpenComponent<Calteto.Blazor.THeadCell>(11);
						__builder3.AddComponentParameter(12, "Column", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Calteto.Blazor.TEditColumn>(col));
						__builder3.CloseComponent();
					}
					else
					{
						if (col.NeedsCell)
						{
							__builder3.OpenComponent<Calteto.Blazor.TCell>(13);
							__builder3.AddComponentParameter(14, "Column", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Calteto.Blazor.TEditColumn>(col));
							__builder3.CloseComponent();
						}
						else
						{
							if (col.ContentTemplate != null)
							{
								__builder3.AddContent(15, col.ContentTemplate(new CellContext(null, col)));
							}
						}
					}
				}
				));
				__builder2.CloseComponent();
			}
			__builder2.CloseElement();
			// The expanded div is a sibling of the row div, so clicks inside it do not reach
			// selectrow.
			if (IsExpanded && ExpandedContent != null)
			{
				__builder2.OpenElement(16, "div");
				__builder2.AddAttribute(17, "class", "expandedcontent");
				__builder2.AddContent(18, ExpandedContent(this));
				__builder2.CloseElement();
			}
		}
		));
		__builder.CloseComponent();
	}
}
