using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;
using MudBlazor.Utilities;
using Calteto.Blazor.Tools;

namespace Calteto.Blazor
{
	/// <summary>
	/// List editor that renders one clickable div per item and moves the highlighted item with the
	/// arrow keys.
	/// </summary>
	public class TEditList : TEditorBase
	{
		/// <summary>
		/// items to show in the list
		/// </summary>
		[Parameter, EditorRequired]
		public System.Collections.IList Items { get; set; }

		string Class
		{
			get
			{
				var builder = new CssBuilder("teditlist");
				builder = builder.AddClass("tfont16", true);
				return builder.Build();
			}
		}

		object _selectedItem = null;
		/// <summary>
		/// item to use for list selection highlighting
		/// </summary>
		[Parameter]
		public object SelectedItem
		{
			get => _selectedItem;
			set
			{
				// Returning early on an equal value keeps a bound parent from being notified again
				// when it echoes the same item back through the parameter.
				if (_selectedItem.DefaultEquals(value)) return;
				_selectedItem = value;
				// The callback is not awaited, so the parent's handler may still be running when
				// StateHasChanged queues this render.
				SelectedItemChanged.InvokeAsync(value);
				StateHasChanged();
			}
		}

		/// <summary>
		/// for using @bind-SelectedItem
		/// </summary>
		[Parameter]
		public EventCallback<object> SelectedItemChanged { get; set; }

		/// <summary>
		/// provide a func to get a string name for each item
		/// </summary>
		[Parameter]
		public Func<object, string> StringFunc { get; set; }

		/// <summary>
		/// Arrow handling runs before the base keydown, so the selection has already moved when the
		/// base sees the key.
		/// </summary>
		protected override async Task keydown(KeyboardEventArgs e)
		{
			if (ProcessKeyDown)
			{
				if (e.Key == "ArrowUp")
				{
					SelectPreviousItem();
				}
				else if (e.Key == "ArrowDown")
				{
					SelectNextItem();
				}
			}

			await base.keydown(e);
		}

		/// <summary>
		/// change the item selection to the item above the currently selected item
		/// </summary>
		public void SelectPreviousItem()
		{
			// With nothing selected, ArrowUp starts from the bottom of the list; on an empty list
			// the selection stays null.
			if (SelectedItem == null)
			{
				SelectedItem = Items.LastOrDefault();
				return;
			}

			var index = Items.IndexOf(SelectedItem);
			// Index 0 wraps to the last item, and -1 (selected item not in Items) also lands on
			// the last item.
			if (index <= 0)
			{
				SelectedItem = Items.LastOrDefault();
				return;
			}
			else
			{
				SelectedItem = Items.ElementAtOrDefault(index - 1);
			}
		}
		/// <summary>
		/// change the selection to the item below the current one
		/// </summary>
		public void SelectNextItem()
		{
			// With nothing selected, ArrowDown starts from the top of the list.
			if (SelectedItem == null)
			{
				SelectedItem = Items.FirstOrDefault();
				return;
			}

			var index = Items.IndexOf(SelectedItem);
			if (index == -1)
			{
				SelectedItem = Items.FirstOrDefault();
				return;
			}
			else
			{
				// Past the end ElementAtOrDefault gives null, which wraps to the first item; a
				// null entry inside the list also wraps to the first item.
				SelectedItem = Items.ElementAtOrDefault(index + 1);
				if (SelectedItem == null)
				{
					SelectedItem = Items.FirstOrDefault();
				}
			}
		}



		/// <summary>
		/// Template for each row, the item is provided.
		/// </summary>
		[Parameter]
		public RenderFragment<object> ItemTemplate { get; set; }

		/// <summary>
		/// should the control process arrow keys to change the selected item
		/// </summary>
		[Parameter]
		public bool ProcessKeyDown { get; set; } = true;

		async Task doclick(object ctx)
		{
			SelectedItem = ctx;
			StateHasChanged();
		}

		string GetItemClass(object item)
		{
			var builder = new CssBuilder();

			builder = builder.AddClass("teditlist-item");
			// Highlighting uses DefaultEquals rather than reference equality, so an equal but
			// separate object still shows as selected.
			builder = builder.AddClass("tselected", (item.DefaultEquals(SelectedItem)));

			return builder.Build();
		}

		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			__builder.OpenElement(0, "div");
			__builder.AddAttribute(1, "class", Class);
			__builder.AddAttribute(2, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, keydown));
			// tabindex 0 lets the list div take focus, which it needs in order to receive keydown
			// and blur events.
			__builder.AddAttribute(3, "tabindex", "0");
			__builder.AddAttribute(4, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, blurred));
			foreach (var item in Items)
			{
				// The item is copied into a local so each click lambda keeps its own item.
				var ctx = item;
				__builder.OpenElement(5, "div");
				// The same sequence numbers repeat on every loop pass, as the render tree builder
				// expects inside a loop.
				__builder.AddAttribute(6, "onclick", (Func<Task>)(() => doclick(ctx)));
				__builder.AddAttribute(7, "class", GetItemClass(ctx));
				__builder.AddContent(8, ItemTemplate(item));
				__builder.CloseElement();
			}
			__builder.CloseElement();
		}

		protected override void OnParametersSet()
		{
			base.OnParametersSet();

			// A fallback template is only built when none is given; StringFunc wins over ToString,
			// and a null item renders as empty text.
			if (ItemTemplate == null)
			{
				if (StringFunc != null)
				{
					ItemTemplate = (ctx) => __builder2 =>
					{
						__builder2.OpenElement(0, "div");
						__builder2.AddContent(1, StringFunc(ctx));
						__builder2.CloseElement();
					};
				}
				else
				{
					ItemTemplate = (ctx) => __builder2 =>
					{
						__builder2.OpenElement(0, "div");
						__builder2.AddContent(1, ctx?.ToString() ?? string.Empty);
						__builder2.CloseElement();
					};
				}
			}
		}
	}
}
