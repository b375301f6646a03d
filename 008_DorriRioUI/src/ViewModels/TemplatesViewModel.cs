/*
 * Loads templates from the template service into a local list and into the locator's repository,
 * and saves that repository. Both steps run inside the busy service's While wrapper, and any
 * exception is shown as an error snackbar instead of being thrown. OnChange fires on each
 * busy-state change, after a successful load and after every save attempt, so a subscribed view
 * can re-render. Call Dispose to drop the subscription to the busy service.
 */
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

public class TemplatesViewModel : IDisposable
{
    private readonly TemplateService _templateService;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;
    private List<template> _templates = [];

    public event Action? OnChange;

    public TemplatesViewModel(TemplateService templateService, BusyService busy,
        ISnackbar snackbar, ILocator locator)
    {
        _templateService = templateService;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;

        // Stays subscribed until Dispose, so busy changes raised by any caller of the shared
        // service also reach this instance.
        _busy.OnChange += Notify;
    }

    public ILocator Locator => _locator;
    public bool IsBusy => _busy.IsBusy;
    public string Title => "Employee Templates";
    public IReadOnlyList<template> Templates => _templates;
    public template? SelectedTemplate { get; set; }

    public async Task LoadAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                var templates = await _templateService.Query().Execute();
                _templates = templates.ToList();
                // Puts the loaded templates into the same repository that SaveAsync hands to the
                // save logic.
                _locator.Repository().StoreItems(_templates);
                Notify();
            }
            catch (Exception ex)
            {
                // If loading fails, _templates keeps its previous contents and Notify is skipped
                // here.
                _snackbar.Add($"Error loading templates: {ex.Message}", Severity.Error);
            }
        });
    }

    public async Task SaveAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                await Dorririo.ViewModels.ManagerSaveLogic.SaveRepositoryAsync(_locator.Repository());
                _snackbar.Add("Saved.", Severity.Success);
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Save failed: {ex.Message}", Severity.Error);
            }
        });
        // Raised after While returns whether the save succeeded or failed, because exceptions are
        // caught inside the wrapper.
        Notify();
    }

    private void Notify() => OnChange?.Invoke();

    public void Dispose()
    {
        _busy.OnChange -= Notify;
    }
}
