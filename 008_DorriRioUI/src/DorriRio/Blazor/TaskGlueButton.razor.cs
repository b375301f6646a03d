using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.Tasks;
using System.ComponentModel;
using Calteto.Repository;

namespace DorriRio.Blazor;

/// <summary>
/// Glue cell of a task row: shows the task's glue text with a link icon and opens the
/// glue dialog on click, Enter or Space.
/// </summary>
public class TaskGlueButton : ComponentBase, IDisposable
{
	[Parameter, EditorRequired]
	public required ITaskRow Item { get; set; }

	[Parameter]
	public IDocument? ParentDocument { get; set; }

	[Inject] private IDialogService DialogService { get; set; } = null!;
	[Inject] private IJSRuntime JS { get; set; } = null!;

	/// <summary>
	/// Root element of the row's glue cell -- `preventDefault()` on its mousedown (see
	/// `RememberEditor`) keeps the editor's focus off it.
	/// </summary>
	ElementReference _root;

	INotifyPropertyChanged? _itemHook;
	bool _open;

	/// <summary>
	/// Whether the row's editor was focused before this glue button took the click, so
	/// the editor's focus can be handled accordingly once the dialog closes.
	/// </summary>
	bool _keepEditor;

	/// <summary>
	/// The item's glue text, or empty when there is none.
	/// </summary>
	string GlueLine => Item.GlueText ?? string.Empty;

	/// <summary>
	/// Title for the glue cell -- the glue text when there is some to show, generic
	/// "Glued to" otherwise.
	/// </summary>
	string GlueTitle =>
		Item.GlueText is var g && !string.IsNullOrWhiteSpace(g)
			? g
			: "Glued to";

	protected override void OnParametersSet()
	{
		// Parameters are set again on every parent render, so skip this when the same item
		// instance comes back to avoid subscribing twice.
		if (ReferenceEquals(_itemHook, Item))
			return;

		// Unsubscribe from the previous item before subscribing to the new one.
		if (_itemHook != null)
			_itemHook.PropertyChanged -= OnItemChanged;
		_itemHook = Item;
		Item.PropertyChanged += OnItemChanged;
	}

	void OnItemChanged(object? sender, PropertyChangedEventArgs e)
	{
		// A null property name means all properties changed. InvokeAsync is used because the event
		// may be raised off the renderer's sync context.
		if (e.PropertyName is nameof(IGlueableVM.GlueText)
			or nameof(ITaskItem.Glue) or null)
			InvokeAsync(StateHasChanged);
	}

	/// <summary>See `TaskDueDate.RememberEditor`.</summary>
	Task RememberEditor() => RememberEditorAsync();

	async Task RememberEditorAsync()
	{
		// While the dialog is open, a mousedown must not overwrite the editor state remembered
		// before it opened.
		if (_open)
			return;
		_keepEditor = await TaskRowActionFocus.EditorFocusedInRowAsync(JS, _root);
	}

	void OnKey(KeyboardEventArgs e)
	{
		// The Key value for the Space bar is a single space character.
		if (e.Key is "Enter" or " ")
			Open();
	}

	async Task Open()
	{
		if (Item.Completed)
			return; // no glue dialog for completed tasks
		// Keyboard opens have no preceding mousedown, so read the editor focus here instead.
		if (!_keepEditor)
			_keepEditor = await TaskRowActionFocus.EditorFocusedInRowAsync(JS, _root);
		// Copied because the finally block clears _keepEditor before the blur call needs the
		// value.
		bool keep = _keepEditor;
		_open = true;
		try
		{
			DialogParameters<TaskGlueDialog> p = new()
			{
				{ dialog => dialog.Item, Item },
				{ dialog => dialog.ParentDocument, ParentDocument },
			};
			IDialogReference d = await DialogService.ShowAsync<TaskGlueDialog>(
				TaskDialogHeading.Title(Item.Description), p, TaskGlueDialog.Options());
			await d.Result;
		}
		finally
		{
			// Reset so the next open reads the editor focus afresh.
			_open = false;
			_keepEditor = false;
			await TaskRowActionFocus.BlurAfterDialogAsync(JS, _root, keep);
		}
	}

	/// <summary>
	/// Unsubscribe so the item no longer calls into this disposed component.
	/// </summary>
	public void Dispose()
	{
		if (_itemHook != null)
			_itemHook.PropertyChanged -= OnItemChanged;
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		// With a null suffix the class is "tasks-glue-cell " with a trailing space. "tasks-open"
		// is added only while the dialog is shown.
		builder.AddAttribute(1, "class", "tasks-glue-cell " + (_open ? "tasks-open" : null));
		builder.AddAttribute(2, "role", "button");
		builder.AddAttribute(3, "tabindex", "0");
		builder.AddAttribute(4, "title", GlueTitle);
		builder.AddAttribute(5, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, RememberEditor));
		// Prevent default so the mousedown doesn't move focus out of the row's editor, and stop
		// propagation so the row doesn't handle it.
		builder.AddEventPreventDefaultAttribute(6, "onmousedown", true);
		builder.AddEventStopPropagationAttribute(7, "onmousedown", true);
		builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Open));
		builder.AddEventStopPropagationAttribute(9, "onclick", true);
		builder.AddAttribute(10, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKey));
		builder.AddEventStopPropagationAttribute(11, "onkeydown", true);
		// _root is only valid after the first render. Until then the JS focus helpers get a
		// default reference.
		builder.AddElementReferenceCapture(12, element => _root = element);
		builder.OpenElement(13, "span");
		builder.AddAttribute(14, "class", "tasks-glue-text");
		builder.AddContent(15, GlueLine);
		builder.CloseElement();
		builder.AddMarkupContent(16, "\r\n    ");
		builder.OpenComponent<MudIcon>(17);
		builder.AddComponentParameter(18, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3.9 12c0-1.71 1.39-3.1 3.1-3.1h4V7H7c-2.76 0-5 2.24-5 5s2.24 5 5 5h4v-1.9H7c-1.71 0-3.1-1.39-3.1-3.1zM8 13h8v-2H8v2zm9-6h-4v1.9h4c1.71 0 3.1 1.39 3.1 3.1s-1.39 3.1-3.1 3.1h-4V17h4c2.76 0 5-2.24 5-5s-2.24-5-5-5z\"/>");
		builder.AddComponentParameter(19, "Size", Size.Small);
		builder.AddComponentParameter(20, "Class", "tasks-glue-icon tasks-row-action");
		builder.CloseComponent();
		builder.CloseElement();
	}
}
