/*
 * Holds the loaded list of computer version records and a selection, and deletes one record at a
 * time through ComputerVersionService after a confirmation supplied by the caller. Loading and the
 * busy flag go through the shared BusyService, whose change events are forwarded through OnChange
 * until Dispose removes the handler. The static helpers build the confirmation text, a computer
 * label, a date string and a sort key for dotted version strings, and they need no instance.
 */
using MudBlazor;
using Cards.Documents;
using Cards.Services;
using Calteto.Blazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dorririo.UI.ViewModels;

public class ComputerVersionViewModel : IDisposable
{
    private readonly ComputerVersionService _service;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;

    public event Action? OnChange;

    private List<ComputerVersion> _versions = new();

    public ComputerVersionViewModel(ComputerVersionService service, BusyService busy, ISnackbar snackbar)
    {
        _service = service;
        _busy = busy;
        _snackbar = snackbar;
        _busy.OnChange += Notify;
    }

    public bool IsBusy => _busy.IsBusy;

    public string Title => "Computer Versions";

    public IReadOnlyList<ComputerVersion> Versions => _versions;

    public ComputerVersion? Selected { get; set; }

    public bool CanDelete => Selected is not null && !IsBusy;

    public async Task LoadAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                var versions = await _service.GetVersions() ?? Array.Empty<ComputerVersion>();
                _versions = versions.ToList();
                // A previous selection that is no longer in the reloaded list is dropped. A failed
                // load keeps both the old list and the selection.
                if (Selected is not null && !_versions.Contains(Selected))
                    Selected = null;
                Notify();
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Error loading computer versions: {ex.Message}", Severity.Error);
            }
        });
    }

    /// <summary>
    /// Deletes the selected computer: asks the view's confirmation with the computer name,
    /// then deletes it remotely and removes it from the local list.
    /// </summary>
    public async Task<ComputerVersionDeleteResult> DeleteSelectedAsync(Func<string, Task<bool>> confirm)
    {
        var version = Selected;
        if (version is null) return ComputerVersionDeleteResult.NothingSelected();

        var message = DeleteConfirmation(new[] { version });
        // A declined confirmation returns before the service is called, carrying the message that
        // was shown.
        if (!await confirm(message))
            return ComputerVersionDeleteResult.WasCancelled(message);

        var deleted = 0;
        var failed = 0;
        try
        {
            // A false result or any exception counts as one failure and leaves the list and
            // selection unchanged. The result therefore always has exactly one deleted or one
            // failed entry.
            if (await _service.DeleteVersion(version))
            {
                _versions.Remove(version);
                if (ReferenceEquals(Selected, version))
                    Selected = null;
                deleted++;
            }
            else
            {
                failed++;
            }
        }
        catch
        {
            failed++;
        }
        Notify();

        return new ComputerVersionDeleteResult(deleted, failed, false, false, message);
    }

    public static string DeleteConfirmation(IReadOnlyList<ComputerVersion> versions)
    {
        var labels = (versions ?? Array.Empty<ComputerVersion>())
            .Where(version => version is not null)
            .Select(DescribeComputer)
            .ToList();

        if (labels.Count == 0) return "";
        if (labels.Count == 1) return $"Delete {labels[0]}?";

        return $"Delete these computers?{Environment.NewLine}{Environment.NewLine}{string.Join(Environment.NewLine, labels)}";
    }

    public static string DescribeComputer(ComputerVersion? version)
    {
        if (version is null) return "this computer";

        // Falls back to Id when Computer is blank, and to "this computer" when that is blank too.
        // A non-blank userName is trimmed and appended, so Computer " PC1 " with userName "user1"
        // gives "PC1 (user1)".
        var computer = string.IsNullOrWhiteSpace(version.Computer) ? version.Id : version.Computer.Trim();
        var label = string.IsNullOrWhiteSpace(computer) ? "this computer" : computer;
        return string.IsNullOrWhiteSpace(version.userName) ? label : $"{label} ({version.userName.Trim()})";
    }

    public static string FormatLastUpdated(DateTime value) =>
        value == default ? "" : value.ToString("M/d/yyyy");

    /// <summary>
    /// Each dot-separated part is padded to eight characters so that ordinal string comparison
    /// orders versions numerically. "1.10" becomes "00000001.00000010", which sorts after
    /// "00000001.00000009" from "1.9".
    /// </summary>
    public static string VersionSortKey(string? version)
    {
        if (string.IsNullOrWhiteSpace(version)) return "";
        var parts = version.Split('.');
        return string.Join('.', parts.Select(PartKey));
    }

    /// <summary>
    /// Non-numeric parts are left-padded with zeros, so "beta" becomes "0000beta". Parts longer
    /// than eight characters are not shortened.
    /// </summary>
    private static string PartKey(string part) =>
        int.TryParse(part, out var value) ? value.ToString("D8") : part.PadLeft(8, '0');

    public void Select(ComputerVersion? version)
    {
        Selected = version;
        Notify();
    }

    private void Notify() => OnChange?.Invoke();

    public void Dispose()
    {
        _busy.OnChange -= Notify;
    }
}

public readonly record struct ComputerVersionDeleteResult(
    int Deleted,
    int Failed,
    bool Cancelled,
    bool NoneSelected,
    string Confirmation)
{
    public static ComputerVersionDeleteResult NothingSelected() => new(0, 0, false, true, "");
    public static ComputerVersionDeleteResult WasCancelled(string confirmation) => new(0, 0, true, false, confirmation);
}
