/*
 * Looks up a purchase order by number, keeps the first match as CurrentPO and loads its items,
 * storing both orders and items in the locator's repository. It can also attach a PDF stream to an
 * item and save the repository. Lookup, attach and save run inside the busy service's While
 * wrapper, show exceptions as error snackbars, and raise OnChange afterwards. LoadPoItemsAsync has
 * no wrapper or try/catch, so a direct caller sees its exceptions, while within
 * LoadPoByNumberAsync they are caught there. Dispose removes the busy-service subscription made in
 * the constructor.
 */
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

public class TestReportViewModel : IDisposable
{
    private readonly POService _poService;
    private readonly PdfService _pdfService;
    private readonly IMTypeMSizeCache _sizeCache;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;

    private List<poitem> _poItems = [];

    public event Action? OnChange;

    public TestReportViewModel(POService poService, PdfService pdfService,
        IMTypeMSizeCache sizeCache, BusyService busy, ISnackbar snackbar,
        ILocator locator)
    {
        _poService = poService;
        _pdfService = pdfService;
        _sizeCache = sizeCache;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;

        _busy.OnChange += Notify;
    }

    public ILocator Locator => _locator;
    /// <summary>
    /// Asks the locator for the repository again on each access.
    /// </summary>
    public IRepository Repository => _locator.Repository();
    public bool IsBusy => _busy.IsBusy;
    public IMTypeMSizeCache SizeCache => _sizeCache;

    public purchaseorder? CurrentPO { get; set; }
    public poitem? CurrentPOItem { get; set; }
    public int? PoNumber { get; set; }
    public IReadOnlyList<poitem> PoItems => _poItems;

    public async Task LoadAsync()
    {
        // No data is fetched here; the method only raises OnChange.
        await Task.CompletedTask;
        Notify();
    }

    public async Task LoadPoByNumberAsync(int poNumber)
    {
        // Set before the lookup, so it holds the requested number even when the lookup fails or
        // finds nothing.
        PoNumber = poNumber;

        await _busy.While(async () =>
        {
            try
            {
                var pos = await _poService.GetPO(poNumber);
                Repository.StoreItems(pos);

                // Only the first returned order is used. If none comes back, CurrentPO becomes
                // null and _poItems keeps the items of the previous order.
                CurrentPO = pos.FirstOrDefault();
                if (CurrentPO is not null)
                {
                    // Passes the loaded order's own number, a long, rather than the int that was
                    // requested.
                    await LoadPoItemsAsync(CurrentPO.number);
                }
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Error loading PO #{poNumber}: {ex.Message}", Severity.Error);
            }
        });

        Notify();
    }

    public async Task LoadPoItemsAsync(long poNumber)
    {
        var items = await _poService.LoadPOItems(poNumber);
        // Items enter the repository before the local list is replaced, so SaveAsync can include
        // them.
        Repository.StoreItems(items);
        _poItems = items.ToList();
        Notify();
    }

    public async Task AttachPdfAsync(poitem item, Stream pdfStream)
    {
        await _busy.While(async () =>
        {
            try
            {
                // The stream is passed through unchanged, and this method does not dispose it.
                await _pdfService.SavePdf(item.Id, pdfStream);
                _snackbar.Add("PDF attached.", Severity.Success);
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Error attaching PDF: {ex.Message}", Severity.Error);
            }
        });

        Notify();
    }

    public async Task SaveAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                await Dorririo.ViewModels.ManagerSaveLogic.SaveRepositoryAsync(Repository);
                _snackbar.Add("Saved.", Severity.Success);
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Save failed: {ex.Message}", Severity.Error);
            }
        });
        Notify();
    }

    private void Notify() => OnChange?.Invoke();

    public void Dispose()
    {
        _busy.OnChange -= Notify;
    }
}
