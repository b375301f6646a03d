using System;
using Microsoft.Extensions.DependencyInjection;

namespace Dorririo.UI.Tasks;

/// <summary>
/// <see cref="ITaskGlueSearchFactory"/> for the web project, creating a
/// <see cref="WebTaskGlueSearch"/> from the service provider.
/// </summary>
public sealed class WebTaskGlueSearchFactory : ITaskGlueSearchFactory
{
    private readonly IServiceProvider _services;

    public WebTaskGlueSearchFactory(IServiceProvider services)
    {
        _services = services;
    }

    /// <summary>
    /// A new search for each call. Its constructor dependencies are resolved from the provider
    /// given to the factory.
    /// </summary>
    public ITaskGlueSearch Create() => ActivatorUtilities.CreateInstance<WebTaskGlueSearch>(_services);
}
