/*
 * Pairs an input editor with a dropdown popup and tracks whether the popup is open, reporting each
 * change through IsOpenChanged. Focus opens the popup unless Escape has closed it. Blur closes it
 * only when focus has left the popup, and it clears the Escape flag, so the next focus opens the
 * popup again.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Calteto.Blazor
{

	public class TEditorPopupBase : TEditorBase
	{
		/// <summary>
		/// the popup editor
		/// </summary>
		protected TEditDropdown tpopup;
		/// <summary>
		/// the input editor
		/// </summary>
		protected TEditInput tinput;

		public override ElementReference? ERef => tinput.ERef;

		/// <summary>
		/// opens or closes the popup
		/// </summary>
		[Parameter]
		public bool IsOpen { get; set; }

		/// <summary>
		/// occurs when the popup open state changes
		/// </summary>
		[Parameter]
		public EventCallback<bool> IsOpenChanged { get; set; }

		protected override async Task focus(FocusEventArgs e)
		{
			await base.focus(e);

			// After Escape this stays true, so focus returning to the input does not reopen the
			// popup.
			if (!popupClosed) OpenPopup();
		}

		public Task<bool> FocusedWithin()
		{
			return tpopup.FocusedWithin();
		}

		protected void OpenPopup()
		{
			IsOpen = true;
			_ = IsOpenChanged.InvokeAsync(true);
			StateHasChanged();
		}

		protected override Task keydown(KeyboardEventArgs e)
		{
			if (e.Key == "Escape")
			{
				ClosePopup();
				popupClosed = true;
			}
			return base.keydown(e);
		}
		protected bool popupClosed;
		protected void ClosePopup()
		{
			IsOpen = false;
			_ = IsOpenChanged.InvokeAsync(false);
			StateHasChanged();
		}

		protected override async Task blurred(FocusEventArgs e)
		{
			// When focus has moved into the popup, the popup stays open and OnBlur is not raised.
			if (await tpopup.FocusedWithin())
			{
				return;
			}

			await base.blurred(e);
			IsOpen = false;
			await IsOpenChanged.InvokeAsync(false);
			popupClosed = false;
			StateHasChanged();
		}
	}
}
