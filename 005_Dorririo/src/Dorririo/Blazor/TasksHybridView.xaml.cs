using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.AspNetCore.Components.WebView.Wpf;
using Microsoft.Extensions.DependencyInjection;
using DorriRio.Blazor;
using DorriRio.Tasks;

namespace DorriRio.Blazor;

/// <summary>
/// WPF host for the Tasks card's hybrid variant. Same shape as the Info panel:
/// the <c>BlazorWebView</c>, mounted with <see cref="TasksHybridRoot"/> and the
/// card's <see cref="TaskManagerViewModelBase"/>.
///
/// The host persists while the card's data context swaps, so the component
/// tracks the context rather than assuming it.
/// </summary>
public partial class TasksHybridView : UserControl
{
	public TasksHybridView()
	{
		InitializeComponent();

		// A DataContext that arrives *before* the first layout pass is not lost —
		// the event fires on assignment, and Loaded confirms the ordinary case.
		DataContextChanged += (_, e) => Bind(e.NewValue as TaskManagerViewModelBase);
		Loaded += (_, _) =>
		{
			HostClarity.Prepare(BlazorHost);
			Bind(DataContext as TaskManagerViewModelBase);
		};
	}

	private void Bind(TaskManagerViewModelBase? vm)
	{
		if (vm is null)
			return;

		// The TaskManagerViewModelBase context is passed as the VM parameter; a null or mismatched
		// context leaves the mounted root untouched.
		BlazorAppRoot.Ensure(
			WebViewRecoveryHost.Current(BlazorHost!).RootComponents,
			typeof(TasksHybridRoot),
			new Dictionary<string, object?> { ["VM"] = vm });
	}
}
