using System.Windows.Controls;
using Cards.Micro;
using Microsoft.AspNetCore.Components;
using DorriRio.Blazor;
using Calteto.Repository;
using Calteto.UI.Tools.BaseControls;

namespace DorriRio.Jobs;

[View(typeof(JobManagerView))]
public sealed class JobManagerHostViewModel(ILocator loc) : CloseViewModel(loc)
{
    public override string DisplayName => "Job Manager";
    /// <summary>
    /// Always false, so closing this screen never reports unsaved changes.
    /// </summary>
    public override bool HasChanges => false;
}

public partial class JobManagerView : BaseUserControl, ILocatorConstructor {
    public JobManagerView(ILocator loc) {
        InitializeComponent();
        // The BlazorWebView is set up through the shared helper; its root is the job manager page.
        HostClarity.Prepare(BlazorHost);
        BlazorAppRoot.Ensure(WebViewRecoveryHost.Current(BlazorHost).RootComponents, typeof(JobManagerBlazorHost));
    }
}
