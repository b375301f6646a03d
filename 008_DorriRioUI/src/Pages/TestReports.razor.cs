using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages
{
    /// <summary>
    /// Test Reports page code-behind. Page lifecycle and wire-up — all logic
    /// lives in <see cref="TestReportViewModel"/>; this class only forwards
    /// toolbar commands and attaches the PDF a user picked for a row.
    /// </summary>
    [Authorize]
    [Route("/material/test-reports")]
    public partial class TestReports : InjectedViewModelComponentBase<TestReportViewModel>
    {
        /// <summary>
        /// Backs the numeric field's two-way binding, so the entered PO number lives on the view
        /// model rather than the page.
        /// </summary>
        private int? PoNumber
        {
            get => VM.PoNumber;
            set => VM.PoNumber = value;
        }

        protected override async Task OnInitializedAsync()
        {
            await VM.LoadAsync();
        }

        private async Task LoadPo()
        {
            // An empty field does nothing: no PO load is attempted until a number is entered.
            if (PoNumber.HasValue) await VM.LoadPoByNumberAsync(PoNumber.Value);
        }

        private Task Save() => VM.SaveAsync();

        /// <summary>
        /// Picking no file returns quietly. The stream is disposed when the attach finishes, so the
        /// view model has to finish reading it before its task completes.
        /// </summary>
        private async Task AttachPdf(Cards.Documents.poitem item, InputFileChangeEventArgs e)
        {
            IBrowserFile? file = e.File;
            if (file is null) return;

            // Test-report PDFs are small; cap the read so an oversize pick
            // throws instead of buffering.
            const long maxBytes = 10L * 1024 * 1024;
            // 10L keeps the 10 MiB product (10 × 1024 × 1024 = 10,485,760 bytes) in long
            // arithmetic.
            await using var stream = file.OpenReadStream(maxBytes);
            await VM.AttachPdfAsync(item, stream);
        }
    }
}
