namespace Cards.Services;

using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;

/// <summary>
/// Template lookups.
/// </summary>
public class TemplateService : QueryService<template>
{
	/// <summary>
	/// Builds the service from a token factory and the service locator.
	/// </summary>
	/// <param name="factory">The token factory.</param>
	/// <param name="loc">The service locator.</param>
	public TemplateService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc)
	{
	}

	/// <summary>
	/// All active templates.
	/// </summary>
	/// <returns>Active templates.</returns>
	public virtual async Task<IEnumerable<template>> All() =>
		await Execute(Query().Add(nameof(template.IsActive), true));
}
