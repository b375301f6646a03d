using System.Collections.Generic;
using System.Threading.Tasks;
using Cards.Services;
using Dorririo.ViewModels;

namespace Dorririo.UI.Hosting;

/// <summary>
/// Stand-in IReportsHost for tiers that don't host native report viewers. It reports
/// itself unavailable and opens nothing.
/// </summary>
public sealed class UnavailableReportsHost : IReportsHost
{
    public bool IsAvailable => false;

    /// <summary>
    /// Always completes with zero and ignores the report, kind and parameters; callers should check
    /// IsAvailable first.
    /// </summary>
    public Task<int> OpenAsync(ReportInfo report, ReportOpenKind kind, IReadOnlyDictionary<string, object> parameters)
        => Task.FromResult(0);
}
