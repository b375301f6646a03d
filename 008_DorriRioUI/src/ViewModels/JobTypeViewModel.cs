/*
 * Edits the single JobTypes document, whose Items collection holds the job types shown in the
 * view, and saves it through the locator's repository. LoadAsync fetches the document from
 * JobTypesService and keeps the instance the repository returns. AddJobType creates a new document
 * on demand when none has loaded. Edits stay in memory until SaveAsync. OnChange fires after each
 * change and after each BusyService change.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Dorririo.ViewModels;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

public class JobTypeViewModel : IDisposable
{
    private readonly JobTypesService _service;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;

    private JobTypes? _jobTypes;

    public JobTypeViewModel(
        JobTypesService service,
        BusyService busy,
        ISnackbar snackbar,
        ILocator locator)
    {
        _service = service;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        _busy.OnChange += Notify;
    }

    public event Action? OnChange;

    public ILocator Locator => _locator;

    public bool IsBusy => _busy.IsBusy;

    public string Title => "Job Types";

    /// <summary>
    /// Before any load or add, an empty collection is returned, so the view can bind without a null
    /// check.
    /// </summary>
    public IEnumerable<JobType> JobTypes => _jobTypes?.Items ?? new ObservableDocumentCollection<JobType>();

    public JobType? SelectedItem { get; set; }

    public async Task LoadAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                _jobTypes = await _service.Load();
                // The instance returned by the repository replaces the fetched one, so later edits
                // act on the object the repository holds.
                _jobTypes = _locator.Repository().StoreItem(_jobTypes);
                Notify();
            }
            catch (Exception ex)
            {
                _snackbar.Add("Error loading job types: " + ex.Message, Severity.Error);
            }
        });
    }

    public void AddJobType()
    {
        if (_jobTypes == null)
        {
            // With no loaded document, a new one is created and stored so that added items have a
            // parent document to be saved with.
            _jobTypes = _service.New();
            _locator.Repository().StoreItem(_jobTypes);
        }
        var item = new JobType { Name = "new" };
        _jobTypes.Items.Add(item);
        SelectedItem = item;
        Notify();
    }

    public void RemoveJobType()
    {
        if (SelectedItem == null || _jobTypes == null) return;
        // This only drops the item from the in-memory collection. The removal is persisted on the
        // next SaveAsync.
        _jobTypes.Items.Remove(SelectedItem);
        SelectedItem = null;
        Notify();
    }

    public async Task SaveAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                await ManagerSaveLogic.SaveRepositoryAsync(_locator.Repository());
                _snackbar.Add("Saved.", Severity.Success);
            }
            catch (Exception ex)
            {
                _snackbar.Add("Save failed: " + ex.Message, Severity.Error);
            }
        });
        // Notify runs after the busy wrapper, on success and on failure alike.
        Notify();
    }

    private void Notify() => OnChange?.Invoke();

    public void Dispose()
    {
        _busy.OnChange -= Notify;
    }
}
