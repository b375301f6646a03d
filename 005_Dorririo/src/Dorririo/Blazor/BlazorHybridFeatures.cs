using System;

namespace DorriRio.Blazor;

/// <summary>
/// Desktop feature switches consumed by the Blazor workspace.
/// </summary>
public static class BlazorHybridFeatures
{
    /// <summary>
    /// Desktop hybrid hosting compiled in; optional views controlled by <see cref="OptionalPagesEnabled"/>.
    /// </summary>
    public const bool IsEnabled = true;

    /// <summary>
    /// Keep optional Blazor pages inactive until their page-level titlebars and menus are complete.
    /// </summary>
    public static bool OptionalPagesEnabled => false;

    /// <summary>
    /// Whether the desktop application owns a native host for <paramref name="featureKey"/>.
    /// </summary>
    /// <param name="featureKey">Application-relative feature key.</param>
    /// <returns>
    /// <see langword="true"/> when a hybrid driver or container may activate; otherwise <see langword="false"/>.
    /// </returns>
    public static bool HostsFeature(string featureKey)
    {
        // Null, empty or whitespace keys are never hosted, even when optional pages are enabled.
        if (string.IsNullOrWhiteSpace(featureKey)) return false;
        // These keys are always hosted; matching ignores case, so "Tasks/My" counts the same as
        // "tasks/my".
        if (string.Equals(featureKey, "payroll/clock-punches", StringComparison.OrdinalIgnoreCase)
            || string.Equals(featureKey, "pos", StringComparison.OrdinalIgnoreCase)
            || string.Equals(featureKey, "payroll/timecards", StringComparison.OrdinalIgnoreCase)
            || string.Equals(featureKey, "payroll/tickets", StringComparison.OrdinalIgnoreCase)
            || string.Equals(featureKey, "profile/my-time", StringComparison.OrdinalIgnoreCase)
            || string.Equals(featureKey, "bids/recap", StringComparison.OrdinalIgnoreCase)
            || string.Equals(featureKey, "jobs/nesting-sandbox", StringComparison.OrdinalIgnoreCase)
            || string.Equals(featureKey, "jobs/billings", StringComparison.OrdinalIgnoreCase)
            || string.Equals(featureKey, "tasks", StringComparison.OrdinalIgnoreCase)
            || string.Equals(featureKey, "tasks/my", StringComparison.OrdinalIgnoreCase)
            || string.Equals(featureKey, "tasks/followup", StringComparison.OrdinalIgnoreCase)
            || string.Equals(featureKey, "tools/standard-job-requirements", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Any other key is hosted only when optional pages are enabled, which is currently never.
        return OptionalPagesEnabled;
    }
}
