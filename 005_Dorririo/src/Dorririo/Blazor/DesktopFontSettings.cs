/*
 * Exposes the main font size stored in LocalSettings, clamped through DesktopFontScale, and lets
 * embedded pages step it by notches. A step writes the new size into the settings and persists it
 * through LocalSettingsService. The constructor subscribes to the settings' PropertyChanged, so a
 * change to MainFontSize, whether made by Step or elsewhere, raises FontSizeChanged.
 */
using System;
using System.ComponentModel;

using Dorririo.UI.Hosting;
using DorriRio.Services;

namespace DorriRio.Blazor;

/// <summary>
/// Owns the desktop main font preference consumed by embedded Dorririo pages.
/// </summary>
public sealed class DesktopFontSettings : IDesktopFontSettings
{
    private readonly LocalSettings _settings;
    private readonly LocalSettingsService _service;
    private readonly INotifyPropertyChanged _changes;

    public DesktopFontSettings(LocalSettings settings, LocalSettingsService service)
    {
        _settings = settings;
        _service = service;
        _changes = settings;
        _changes.PropertyChanged += OnSettingsChanged;
    }

    public double FontSize => DesktopFontScale.Clamp(_settings.MainFontSize);

    public event Action? FontSizeChanged;

    public double Step(int notches)
    {
        double current = FontSize;
        double stepped = DesktopFontScale.Step(current, notches);
        // A step that leaves the size within 0.001 of the current value returns early, so nothing
        // is written or saved and no change event fires.
        if (Math.Abs(stepped - current) < 0.001)
            return current;

        _settings.MainFontSize = stepped;
        _service.Save();
        return stepped;
    }

    private void OnSettingsChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A null property name means any property may have changed, so it also raises
        // FontSizeChanged.
        if (e.PropertyName is null
            || e.PropertyName == nameof(LocalSettings.MainFontSize))
        {
            FontSizeChanged?.Invoke();
        }
    }
}
