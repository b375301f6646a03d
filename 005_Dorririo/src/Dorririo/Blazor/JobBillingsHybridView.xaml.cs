using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.AspNetCore.Components.WebView.Wpf;
using Microsoft.Extensions.DependencyInjection;
using DorriRio.Blazor;
using DorriRio.Jobs;

namespace DorriRio.Blazor;

/// <summary>
/// WPF host for the Billings panel's hybrid variant. Same shape as the Info
/// hybrid view but for its own Blazor root: the BlazorWebView prepared on load,
/// <see cref="JobBillingsHybridRoot"/> mounted with the job's own view model.
/// </summary>
public partial class JobBillingsHybridView : UserControl
{
	public JobBillingsHybridView()
	{
		InitializeComponent();

		// A DataContext that arrives *before* the first layout pass is not lost.
		DataContextChanged += (_, e) => Bind(e.NewValue as JobInfoViewModel);
		// Prepare runs before the first Bind on load, so the host is set up before its root
		// components are touched.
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

		// Ensure keeps an existing root when its VM parameter is the same reference, so repeated
		// binds to one view model do not rebuild the component.
		BlazorAppRoot.Ensure(
			WebViewRecoveryHost.Current(BlazorHost!).RootComponents,
			typeof(JobBillingsHybridRoot),
			new Dictionary<string, object?> { ["VM"] = vm });
	}
}
