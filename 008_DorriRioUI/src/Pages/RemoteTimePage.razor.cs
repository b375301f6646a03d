using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Dorririo.UI.Components;
using Dorririo.UI.Components.PayrollComponents;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages;

/// <summary>
/// The remote/app surface's time page for the current user. It renders the week editor, or a denied note when the
/// user may not enter time.
/// </summary>
[Authorize]
[Route("/profile/my-time")]
public class RemoteTimePage : InjectedViewModelComponentBase<RemoteTimeTicketsViewModel> {
   /// <summary>
   /// The caller's shared time-tickets session, passed in by the host as a <see cref="Parameter"/>. When present, the
   /// page's view model is attached to it.
   /// </summary>
   [Parameter]
   public ITimeTicketsSession? Session { get; set; }

   /// <summary>
   /// Re-attaches on every parameter update, so a different Session passed in later also gets this
   /// view model; with no Session or no VM nothing is attached.
   /// </summary>
   protected override void OnParametersSet() {
      base.OnParametersSet();
      if (VM != null) { Session?.Attach(VM); }
   }

   protected override async Task OnInitializedAsync() {
      // Attaches before loading so the shared session holds the view model while its tickets load.
      if (VM != null) { Session?.Attach(VM); }
      // Loads only when the view model has not loaded yet, so an already-loaded view model is not
      // fetched again.
      if (VM != null && !VM.HasLoaded) { await VM.LoadAsync(); }
   }

   protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
      // The denial shows only after loading, so the editor renders while permission is still
      // unknown.
      if (VM != null && !VM.MayEnterTime && VM.HasLoaded) {
         __builder.OpenElement(0, "div");
         __builder.AddAttribute(1, "class", "ftb-page");
         __builder.AddAttribute(2, "role", "alert");
         __builder.AddAttribute(3, "b-wjt356f1al");
         __builder.AddContent(4, VM.DeniedMessage);
         __builder.CloseElement();
         return;
      }
      __builder.OpenComponent<TimeTicketWeekEditor>(5);
      // The cast lets the editor's Model parameter take this view model.
      __builder.AddComponentParameter(6, nameof(TimeTicketWeekEditor.Model), VM);
      __builder.AddComponentParameter(7, nameof(TimeTicketWeekEditor.Session), Session);
      __builder.CloseComponent();
   }
}
