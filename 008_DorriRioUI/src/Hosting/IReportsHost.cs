/*
 * Opens a ReportInfo in a given ReportOpenKind with named parameters, yielding an int, plus an
 * IsAvailable flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cards.Services;

namespace Dorririo.UI.Hosting;

public interface IReportsHost
{
    bool IsAvailable { get; }

    Task<int> OpenAsync(ReportInfo report, ReportOpenKind kind, IReadOnlyDictionary<string, object> parameters);
}
