using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Dorririo.UI.Shell;

namespace DorriRio.Blazor;

/// <summary>
/// The per-tab Blazor service provider: tab-scoped services resolve from the
/// tab's own graph, everything else falls through to the long-lived host graph.
///
/// <see cref="CreateScope"/> handles any explicit scope creation, such as the one
/// BlazorWebView performs for a root component, and tracks the tab scope it creates.
/// </summary>
public sealed class HybridTabServices : IServiceProvider, IServiceScopeFactory
{
	private readonly IServiceProvider _root;
	private readonly Func<string, bool>? _keyInUse;
	private readonly System.Collections.Generic.List<ShellTabScope> _scopes = new();

	// The shared set: every singleton descriptor whose service type is a class in
	// the Dorririo.UI namespace. Tab scopes serve these from the host.
	//
	// Recorded once at startup by the composition root; empty until then.
	private static readonly object HostSharedGate = new();
	private static System.Collections.Generic.HashSet<Type> _hostShared = new();

	public HybridTabServices(IServiceProvider root, Func<string, bool>? keyInUse = null)
	{
		_root = root ?? throw new ArgumentNullException(nameof(root));
		_keyInUse = keyInUse;
	}

	/// <summary>Records the exact shared set, taken from the composed registrations themselves.</summary>
	public static void RecordHostShared(IServiceCollection services)
	{
		ArgumentNullException.ThrowIfNull(services);

		// Only closed, non-generic singleton service types under the Dorririo.UI namespace
		// prefix qualify; interfaces and open generics never enter the set, and a later call
		// replaces the set wholesale.
		var hostShared = services
			.Where(d => d.Lifetime == ServiceLifetime.Singleton
				&& d.ServiceType is { IsGenericTypeDefinition: false } type
				&& type.IsClass
				&& d.ServiceType.Namespace?.StartsWith("Dorririo.UI", StringComparison.Ordinal) == true)
			.Select(d => d.ServiceType)
			.ToHashSet();

		// The set is swapped as one reference under the gate, so a reader sees either the old set
		// or the new one, never a partial one.
		lock (HostSharedGate)
			_hostShared = hostShared;
	}

	private static bool IsHostShared(Type type)
	{
		lock (HostSharedGate)
			return _hostShared.Contains(type);
	}

	public object? GetService(Type serviceType)
	{
		// Scope requests come back here so that BlazorWebView's scopes become tracked tab scopes;
		// every other type resolves from the host.
		if (serviceType == typeof(IServiceScopeFactory))
			return this;

		return _root.GetService(serviceType);
	}

	public IServiceScope CreateScope()
	{
		// Each tab scope wraps a fresh host scope and is handed the shared-set check and the key
		// probe.
		var scope = new ShellTabScope(_root.GetRequiredService<IServiceScopeFactory>().CreateScope(),
			null, IsHostShared, _keyInUse);
		lock (_scopes)
		{
			// Disposed scopes are pruned on each creation, so the list stays bounded by the number
			// of live tabs.
			_scopes.RemoveAll(s => s.IsDisposed);
			_scopes.Add(scope);
		}
		return scope;
	}

	/// <summary>Whether any live tab locator holds a cache entry under the key.</summary>
	public bool UsesRepositoryKey(string key)
	{
		lock (_scopes)
			return _scopes.Any(s => !s.IsDisposed && s.UsesRepositoryKey(key));
	}

	/// <summary>Releases every tab scope's locator cache; see <see cref="ShellTabScope.ReleaseCache"/>.</summary>
	public int ReleaseCache(Func<string, bool>? keyInUse = null)
	{
		List<ShellTabScope> scopes;
		lock (_scopes)
		{
			// The scopes are copied and disposed ones pruned under the lock, then released outside it,
			// so a slow release never blocks CreateScope.
			scopes = _scopes.ToList();
			_scopes.RemoveAll(s => s.IsDisposed);
		}

		var released = 0;
		foreach (var scope in scopes)
			released += scope.ReleaseCache(keyInUse);
		return released;
	}
}
