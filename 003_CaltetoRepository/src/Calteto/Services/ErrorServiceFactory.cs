/*
 * Hands out error services once Setup has run. Setup stores the provider and the required
 * IErrorService, then swaps Create so that a name resolves a named service and no name returns
 * Current.
 */
using System;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Calteto.Repository;

namespace Calteto.Services;

public static class ErrorServiceFactory
{
	public delegate IErrorService CreateDelegate(string? name = null);
	private static IErrorService? fallback;
	private static readonly AsyncLocal<IErrorService?> ambient = new();
	private static IServiceProvider? provider;
	private static bool isSetup = false;

	public static IErrorService Current => ambient.Value ?? fallback!;

	public static void Setup(IServiceProvider services)
	{
		var errorService = services.GetRequiredService<IErrorService>();
		provider = services;
		fallback = errorService;
		// The ambient value flows only within this execution context; other contexts read the
		// stored fallback through Current.
		ambient.Value = errorService;
		isSetup = true;
		Create = DefaultCreate;
	}

	public static CreateDelegate Create { get; private set; } = name =>
	{
		if (!isSetup)
			throw new InvalidOperationException("ErrorServiceFactory is not setup. Call Setup method with IServiceProvider before using Create.");
		return DefaultCreate(name);
	};

	private static CreateDelegate DefaultCreate = (name) => name is not null ? IContainerExtensions.Resolve<IErrorService>(provider!, name) : Current;
}
