using System;

namespace Dorririo.ViewModels.Abstractions;

/// <summary>
/// Minimal contract for view models that hold displayed state and need to
/// notify subscribers when persisted data changes.
/// </summary>
public interface IViewModelRefresh
{
	/// <summary>Raised after <see cref="NotifyStateChanged"/> so UI can refresh.</summary>
	event Action OnChange;

	/// <summary>Call when data the UI depends on has been replaced or updated in bulk.</summary>
	void NotifyStateChanged();
}
