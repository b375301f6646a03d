using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor.Utilities;
using Calteto.Blazor.Tools;

namespace Calteto.Blazor
{
	/// <summary>
	/// Shared editor base: value binding, focus, blur and input callbacks, and select-on-focus.
	/// </summary>
	public class TEditorBase : TEditComponentBase, ITEditor
	{
		protected TEditorBase _cref;

		[Inject]
		public CaltetoJsInterop jsi { get; set; }

		/// <summary>
		/// selects all the text in the editor
		/// </summary>
		/// <returns></returns>
		public virtual async ValueTask Select()
		{
			// Does nothing until an element reference exists, such as before the first render.
			if (ERef is ElementReference eref)
			{
				await jsi.Select(eref);
			}
		}

		protected ElementReference? _eref;
		/// <summary>
		/// the element reference
		/// </summary>
		public virtual ElementReference? ERef => _eref ?? _cref?.ERef;

		private string _value;


		/// <summary>
		/// the string value the control is bound to
		/// </summary>
		/// <value>
		/// the current value
		/// </value>
		[Parameter]
		public virtual string Value
		{
			get { return _value; }
			set
			{
				// Setting an equal string does not raise ValueChanged, so a parent binding its own
				// value back does not loop.
				if (_value == value) return;
				_value = value;
				HandleValueChanged(_value);
			}
		}
		/// <summary>
		/// allows the derived editor to override what happens when the value changes
		/// </summary>
		/// <param name="value">the string value of the changed property</param>
		protected virtual void HandleValueChanged(string value)
		{
			// The callback is not awaited.
			ValueChanged.InvokeAsync(value);
		}

		/// <summary>
		/// event callback when the value property is updated
		/// allows this control to be bound to another property
		/// </summary>
		[Parameter]
		public EventCallback<string> ValueChanged { get; set; }

		/// <summary>
		/// event callback for when the control provides an input event
		/// </summary>
		[Parameter]
		public EventCallback<Microsoft.AspNetCore.Components.ChangeEventArgs> OnInput { get; set; }

		/// <summary>
		/// event callback for when the control loses focus
		/// </summary>
		[Parameter]
		public EventCallback<Microsoft.AspNetCore.Components.Web.FocusEventArgs> OnBlur { get; set; }

		/// <summary>
		/// event callback for when the control gains focus
		/// </summary>
		[Parameter]
		public EventCallback<Microsoft.AspNetCore.Components.Web.FocusEventArgs> OnFocus { get; set; }

		/// <summary>
		/// event callback for when a keydown event occurs
		/// </summary>
		[Parameter]
		public EventCallback<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs> OnKeyDown { get; set; }

		/// <summary>
		/// if true, will select the text in this control when it is focused
		/// </summary>
		[Parameter]
		public bool SelectOnFocus { get; set; } = true;

		/// <summary>
		/// additional css class for the control
		/// </summary>
		[Parameter]
		public string Class { get; set; } = "";

		/// <summary>
		/// UseDefaultClass adds the default styling class for the editor
		/// if only using class, turn this off
		/// </summary>
		[Parameter]
		public bool UseDefaultClass { get; set; } = true;

		protected virtual string DefaultClass => "tcelleditor";
		protected virtual string BuiltClass
		{
			get
			{
				var builder = new CssBuilder();
				builder = builder.AddClass(DefaultClass, UseDefaultClass);
				// Class defaults to an empty string; NotEmpty keeps an empty or blank class out of
				// the built list.
				builder = builder.AddClass(Class, Class.NotEmpty());
				return builder.Build();
			}
		}

		protected virtual async Task input(Microsoft.AspNetCore.Components.ChangeEventArgs e)
		{
			await OnInput.InvokeAsync(e);
		}


		protected virtual async Task blurred(FocusEventArgs e)
		{
			await OnBlur.InvokeAsync(e);
		}

		protected virtual async Task focus(FocusEventArgs e)
		{
			await OnFocus.InvokeAsync(e);
			// Selection happens after OnFocus, so the handler runs before the text is selected.
			if (SelectOnFocus)
			{
				await this.Select();
			}
		}

		/// <summary>
		/// No-op hook that derived editors override to handle keys.
		/// </summary>
		protected virtual async Task keydown(KeyboardEventArgs e)
		{
		}
	}
}
