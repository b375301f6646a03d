/*
 * Subscribes to a keyboard service when the component starts, passes each key to both callbacks,
 * exposes the modifier state and ends the subscription on dispose.
 */
using Microsoft.AspNetCore.Components;
using System;


namespace Calteto.Blazor
{
	public class TKeyboard : ComponentBase, IDisposable
	{
		IDisposable keywatcher;

		[Inject]
		JSKeyboardService kb { get; set; }

		[Parameter]
		public EventCallback<string> KeyCodePressed { get; set; }
		[Parameter]
		public EventCallback<TKeyboardArgs> KeyDown { get; set; }


		public bool Alt => kb.Alt;
		public bool Shift => kb.Shift;
		public bool Control => kb.Control;

		protected override void OnInitialized()
		{
			base.OnInitialized();

			// Kept so that Dispose can end the subscription.
			keywatcher = kb.KeyPressed.Subscribe(keypressed);
		}

		private void keypressed(TKeyboardArgs args)
		{
			KeyCodePressed.InvokeAsync(args.code);
			KeyDown.InvokeAsync(args);
		}

		public void Dispose()
		{
			keywatcher?.Dispose();
		}
	}
}
