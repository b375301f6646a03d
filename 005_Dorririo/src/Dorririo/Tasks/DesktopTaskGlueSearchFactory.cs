/*
 * Creates task glue searches by resolving a WebTaskGlueSearch from the stored locator on every
 * Create call, throwing InvalidOperationException instead of returning null when nothing resolves.
 */
using Dorririo.UI.Tasks;
using Calteto.Repository;

namespace DorriRio.Tasks;

/// <summary>Desktop glue search resolved as <see cref="WebTaskGlueSearch"/>.</summary>
public sealed class DesktopTaskGlueSearchFactory : ITaskGlueSearchFactory
{
    private readonly ILocator _locator;

    public DesktopTaskGlueSearchFactory(ILocator locator) => _locator = locator;

    public ITaskGlueSearch Create() =>
        _locator.Resolve<WebTaskGlueSearch>() ?? throw new InvalidOperationException("Glue search is not available.");
}
