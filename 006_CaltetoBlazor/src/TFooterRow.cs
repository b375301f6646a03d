/*
 * Renders a footer row whose cells line up with the grid's columns, cascading itself as IViewRow
 * as the data rows do. Each column gets a TCellContainer flagged IsFooter, holding either a
 * TFooterSumCell or the column's FooterTemplate. Cells registered through AddCell receive
 * UpdateState on each Item assignment. There is no click handling, selection or expansion.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor.Utilities;

namespace Calteto.Blazor;

public class TFooterRow: TEditComponentBase, IViewRow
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
		set
		{
			_item = value;
			StateHasChanged();
			foreach(ITCell c in Cells)
				c.UpdateState(_item);
		}
	}

	#endregion

	#region Fields

	/// <summary>
	/// This starts as an empty object rather than null, so Item is non-null before the parameter is
	/// first set.
	/// </summary>
	private object _item = new();

	#endregion

	#region Properties

	private List<ITCell> Cells { get; set; } = new();

	public string Class
	{
		get
		{
			// Footers share the data-row class, so they take the same row styling without any
			// header or selection class.
			return new CssBuilder().AddClass("teditrow")
								   .Build();
		}
	}

	#endregion

	#region Methods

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
			foreach (var col in Grid.ColumnList)
			{
				__builder2.OpenComponent<Calteto.Blazor.TCellContainer>(5);
				__builder2.AddComponentParameter(6, "Border", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(Border));
				__builder2.AddComponentParameter(7, "IsFooter", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
				__builder2.AddComponentParameter(8, "Column", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Calteto.Blazor.TEditColumn>(col));
				__builder2.AddAttribute(9, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
					// Sum takes precedence: such a column shows the total, and its FooterTemplate
					// is not rendered.
					if (col.FooterType == FooterType.Sum)
					{
						__builder3.OpenComponent<Calteto.Blazor.TFooterSumCell>(10);
						__builder3.AddComponentParameter(11, "Column", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Calteto.Blazor.TEditColumn>(col));
						// The sum covers the grid's whole ItemsSet, not this row's Item.
						__builder3.AddComponentParameter(12, "ItemsSource", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.IList?>(Grid.ItemsSet));
						__builder3.CloseComponent();
					}
					else
					{
						// A column with neither a Sum footer nor a FooterTemplate leaves its
						// container empty.
						if (col.FooterTemplate != null)
						{
							__builder3.AddContent(13, col.FooterTemplate(new CellContext(null, col)));
						}
					}
				}
				));
				__builder2.CloseComponent();
			}
			__builder2.CloseElement();
		}
		));
		__builder.CloseComponent();
	}
}
