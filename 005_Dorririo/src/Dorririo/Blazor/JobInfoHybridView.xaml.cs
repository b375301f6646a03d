using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.AspNetCore.Components.WebView.Wpf;
using Microsoft.Extensions.DependencyInjection;
using DorriRio.Blazor;
using DorriRio.Jobs;

namespace DorriRio.Blazor;

/// <summary>
/// WPF host for the Info panel's hybrid variant: the BlazorWebView, mounted
/// with the Blazor component it names and the job's view model.
///
/// The host persists while the card's data context swaps, so the component
/// tracks the context rather than assuming it.
/// </summary>
public partial class JobInfoHybridView : UserControl
{
	public JobInfoHybridView()
	{
		InitializeComponent();

		// A DataContext that arrives *before* the first layout pass is not lost —
		// the event fires on assignment, and Loaded confirms the ordinary case.
		DataContextChanged += (_, e) => Bind(e.NewValue as JobInfoViewModel);
		Loaded += (_, _) =>
		{
			HostClarity.Prepare(BlazorHost);
			Bind(DataContext as JobInfoViewModel);
		};
	}

	private void Bind(JobInfoViewModel? vm)
	{
		if (vm is null)
			return;

		// The VM parameter is compared by reference, so a different view model instance replaces
		// the root.
		BlazorAppRoot.Ensure(
			WebViewRecoveryHost.Current(BlazorHost!).RootComponents,
			typeof(JobInfoHybridRoot),
			new Dictionary<string, object?> { ["VM"] = vm });
	}
}
