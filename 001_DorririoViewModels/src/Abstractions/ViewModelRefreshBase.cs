using System;

namespace Dorririo.ViewModels.Abstractions;

/// <summary>
/// Base of view models that tell their UI to refresh: <see cref="Notify"/> raises
/// <see cref="OnChange"/> and fits where an <see cref="Action"/> is expected
/// (e.g. <c>Busy.OnChange += Notify</c>).
/// </summary>
public abstract class ViewModelRefreshBase : IViewModelRefresh
{
	public event Action? OnChange;

	public void NotifyStateChanged() => Notify();

	protected void Notify() => OnChange?.Invoke();
}
