/*
 * Shows one grid cell as a focusable span that cascades itself to its content and renders either
 * the column's content template or its edit template. A click on a cell that is not editing opens
 * the editor, unless the cell is read-only: it switches to the edit template, asks for a render,
 * moves focus to the input inside the span and marks the item active on the column. Closing the
 * editor swaps the content template back, returns focus to the span and sets a flag. The next
 * render that is not editing then measures the whole column instead of only this cell.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor.Utilities;
using System;
using System.Threading.Tasks;

namespace Calteto.Blazor
{
	public class TCell : TCellBase
	{
		protected override string Class
		{
			get
			{
				// With FontSize Large and FontWeight BoldItalic the built class is "teditcell
				// tfontLarge tfontBold tfontItalic".
				var builder = new CssBuilder("teditcell");
				builder = builder.AddClass("tfontLarge", Column.FontSize == CellFontSize.Large);
				builder = builder.AddClass("tfontSmall", Column.FontSize == CellFontSize.Small);
				builder = builder.AddClass("tfontBold", Column.FontWeight == CellFontType.Bold);
				builder = builder.AddClass("tfontItalic", Column.FontWeight == CellFontType.Italic);
				builder = builder.AddClass("tfontBold tfontItalic", Column.FontWeight == CellFontType.BoldItalic);
				return builder.Build();
			}
		}

		/// <summary>
		/// allows the caller to activate the cell editor
		/// </summary>
		/// <returns></returns>
		public override async Task ActivateEditor()
		{
			if (IsReadOnly) return;

			// The flag and the template change before the render request, so the rendered span
			// already holds the editor; the child input is focused only after that render, when it
			// exists inside the container.
			IsEditing = true;
			CellContent = Column.EditTemplate;
			await RequestStateChange();

			await jsi.FocusChildInput(container);

			Column.SetActive(Item);
		}

		/// <summary>
		/// allows the grid to update its state when the item on this cell changes
		/// </summary>
		/// <param name="item"></param>
		public override void UpdateState(object item)
		{
			this.ReceiveStateChangeRequest(item);
		}

		protected override async Task cellclicked(MouseEventArgs args)
		{
			if (IsEditing == false)
			{
				await ActivateEditor();
			}
		}

		bool remeasure = false;
		protected override void OnParametersSet()
		{
			base.OnParametersSet();

			// The template follows IsEditing on every parameter update, so new parameters during
			// an edit keep the editor showing.
			if (IsEditing)
			{
				CellContent = Column.EditTemplate;
			}
			else
			{
				CellContent = Column.ContentTemplate;
			}
		}
		protected override void DeactivateEditor()
		{
			if (IsEditing)
			{
				IsEditing = false;
				CellContent = Column.ContentTemplate;
				ElementFocus.TryAsync(() => container.FocusAsync().AsTask());
				RequestStateChange();
				// Leaving edit mode sets this flag so the next render measures the column's
				// maximum width rather than only this cell's width.
				remeasure = true;
			}
		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			await base.OnAfterRenderAsync(firstRender);

			//we don't measure while we are editing
			//any measurement must be performed on an item not in edit mode
			if (IsEditing) return;

			if (remeasure)
			{
				remeasure = false;
				await Column.MeasureMaxWidth();
			}
			else
			{
				// The normal path measures this cell's span and passes the result to the column.
				var w = await Column.MeasureWidth(container);
				Column.SetWidth(w, false);
			}

		}

		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			__builder.OpenComponent<CascadingValue<TCell>>(0);
			__builder.AddAttribute(1, "Value", this);
			__builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
			{
				__builder2.OpenElement(3, "span");
				__builder2.AddAttribute(4, "class", Class);
				__builder2.AddAttribute(5, "tabindex", "0");
				__builder2.AddAttribute(6, "style", "text-align: " + textalign);
				__builder2.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, cellclicked));
				__builder2.AddAttribute(8, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, keypressed));
				__builder2.AddElementReferenceCapture(9, __value => { container = __value; });
				__builder2.AddContent(10, CellContent(Context));
				__builder2.CloseElement();
			}));
			__builder.CloseComponent();
		}
	}
}
