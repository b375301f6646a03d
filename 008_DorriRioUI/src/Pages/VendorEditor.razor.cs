using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages
{
    /// <summary>
    /// Vendors page code-behind. Thin shell: attaches the vendor session,
    /// cascades the view model to the prospect editor beneath it, and delegates all
    /// logic to <see cref="VendorEditorViewModel"/>.
    /// </summary>
    [Authorize]
    [Route("/vendors")]
    public partial class VendorEditor : InjectedViewModelComponentBase<VendorEditorViewModel>
    {
        [Parameter]
        public IProspectEditorSession? Session { get; set; }

        /// <summary>
        /// Re-attaches on each parameter change so a session passed in later still receives the
        /// view model.
        /// </summary>
        protected override void OnParametersSet()
        {
            base.OnParametersSet();
            AttachSession();
        }

        protected override async Task OnInitializedAsync()
        {
            // Attaching before the load lets the session see the view model before any data
            // arrives. A null Session is skipped.
            AttachSession();
            await VM.LoadAsync();
        }

        private void AttachSession()
        {
            // Guards against the view model not yet being injected when parameters are set.
            if (VM is null) return;
            Session?.Attach(VM);
        }
    }
}
