/*
 * Hosts a BlazorWebView that mounts JobSubmittalsHybridRoot with the JobInfoViewModel as its VM
 * parameter, binding whenever the data context changes and again on load once the host is
 * prepared.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.AspNetCore.Components.WebView.Wpf;
using Microsoft.Extensions.DependencyInjection;
using DorriRio.Blazor;
using DorriRio.Jobs;

namespace DorriRio.Blazor;

public partial class JobSubmittalsHybridView : UserControl
{
	public JobSubmittalsHybridView()
	{
		InitializeComponent();
		DataContextChanged += (_, e) => Bind(e.NewValue as JobInfoViewModel);
		Loaded += (_, _) =>
		{
			HostClarity.Prepare(BlazorHost);
			Bind(DataContext as JobInfoViewModel);
		};
	}

	private void Bind(JobInfoViewModel? vm)
	{
		// A null or non-JobInfoViewModel context leaves the mounted root untouched.
		if (vm is null) return;
		BlazorAppRoot.Ensure(
			WebViewRecoveryHost.Current(BlazorHost!).RootComponents,
			typeof(JobSubmittalsHybridRoot),
			new Dictionary<string, object?> { ["VM"] = vm });
	}
}
