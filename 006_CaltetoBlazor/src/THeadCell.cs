/*
 * Header cell for one column: it shows the column's HeaderTemplate, sorts the column on click and
 * reports its rendered width back to the column after each render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor.Utilities;

namespace Calteto.Blazor;

public class THeadCell: TCellBase
{
    #region Fields

	private ICellContext _context = null!;

	private bool remeasure;

	#endregion

	#region Other CSS Stuff

	protected override string Class => new CssBuilder("tcellheader").Build();

    #endregion

	#region Methods

    /// <summary>
    /// Read-only cells return before any change. Otherwise the content switches to EditTemplate,
    /// focus moves into the container, and only then is Item marked active on the column.
    /// </summary>
    public override async Task ActivateEditor()
	{
		if (IsReadOnly) return;

		IsEditing = true;
		CellContent = Column.EditTemplate;
		StateHasChanged();

		await jsi.FocusChild(container);
		
		Column.SetActive(Item);
	}

	public override ICellContext GetContext()
	{
		// The context is created on the first call and cached, so every render passes the same
		// instance.
		return _context ??= new HeaderCellContext(this, Column);
	}

	public override void UpdateState(object item)
	{
	}

	#endregion

	#region Events

	protected override async Task cellclicked(MouseEventArgs args)
	{
		await Column.Sort();
	}

	#endregion

	protected override void OnParametersSet()
	{
		base.OnParametersSet();
		// This runs on every parameter set, so a parent re-render replaces an EditTemplate
		// installed by ActivateEditor.
		CellContent = Column.HeaderTemplate;
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		await base.OnAfterRenderAsync(firstRender);

		if (remeasure)
		{
			remeasure = false;
			await Column.MeasureMaxWidth();
		}
		else
		{
			// The width is measured after every render, so the column width follows changes in
			// header content.
			double w = await Column.MeasureWidth(container);
			Column.SetWidth(w);
		}
	}

	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
		__builder.OpenElement(0, "span");
		__builder.AddAttribute(1, "class", Class);
		__builder.AddAttribute(2, "style", "text-align: " + textalign);
		__builder.AddAttribute(3, "onclick", (Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, cellclicked)));
		__builder.AddAttribute(4, "onkeypress", (Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, keypressed)));
		__builder.AddElementReferenceCapture(5, (Microsoft.AspNetCore.Components.ElementReference __value) => { container = __value; });
		__builder.AddContent(6, CellContent(Context));
		__builder.CloseElement();
	}
}
