// Stand-in for BlazorWebView of Microsoft.AspNetCore.Components.WebView.Wpf: a WPF control that shows a
// WebView2, serves the host page's folder at https://0.0.0.0/ and runs the root components in it through
// the served WebViewManager of Microsoft.AspNetCore.Components.WebView.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.FileProviders;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace Microsoft.AspNetCore.Components.WebView.Wpf;

public class BlazorWebView : Control, IAsyncDisposable
{
    public static readonly DependencyProperty HostPageProperty = DependencyProperty.Register(
        nameof(HostPage), typeof(string), typeof(BlazorWebView), new PropertyMetadata(null, OnSettingChanged));

    public static readonly DependencyProperty StartPathProperty = DependencyProperty.Register(
        nameof(StartPath), typeof(string), typeof(BlazorWebView), new PropertyMetadata("/"));

    public static readonly DependencyProperty ServicesProperty = DependencyProperty.Register(
        nameof(Services), typeof(IServiceProvider), typeof(BlazorWebView), new PropertyMetadata(null, OnSettingChanged));

    private const string AppOrigin = "https://0.0.0.0/";
    /// <summary>
    /// This stub hosts a WebView2CompositionControl, where the library's BlazorWebView hosts the
    /// WPF WebView2 control and exposes that control through its WebView property.
    /// </summary>
    private readonly WebView2CompositionControl _webView = new();
    private Manager? _manager;
    private bool _started;

    public BlazorWebView()
    {
        RootComponents.CollectionChanged += (_, e) =>
        {
            if (_manager is null) return;
            foreach (RootComponent root in e.OldItems ?? Array.Empty<RootComponent>())
                _ = root.RemoveFromWebViewManagerAsync(_manager);
            foreach (RootComponent root in e.NewItems ?? Array.Empty<RootComponent>())
                _ = root.AddToWebViewManagerAsync(_manager);
        };
        Template = new ControlTemplate(typeof(BlazorWebView)) { VisualTree = new FrameworkElementFactory(typeof(ContentPresenter), "host") };
        Loaded += (_, _) => Start();
    }

    public string HostPage { get => (string)GetValue(HostPageProperty); set => SetValue(HostPageProperty, value); }
    public string StartPath { get => (string)GetValue(StartPathProperty); set => SetValue(StartPathProperty, value); }
    public IServiceProvider Services { get => (IServiceProvider)GetValue(ServicesProperty); set => SetValue(ServicesProperty, value); }
    public RootComponentsCollection RootComponents { get; } = new();
    public WebView2CompositionControl WebView => _webView;

    public event EventHandler<BlazorWebViewInitializingEventArgs>? BlazorWebViewInitializing;
    public event EventHandler<BlazorWebViewInitializedEventArgs>? BlazorWebViewInitialized;

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        if (GetTemplateChild("host") is ContentPresenter presenter)
            presenter.Content = _webView;
    }

    private static void OnSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is BlazorWebView web && web.IsLoaded) web.Start();
    }

    private async void Start()
    {
        // Starts once, when loaded with a host page and services.
        if (_started || string.IsNullOrEmpty(HostPage) || Services is null) return;
        _started = true;

        var initializing = new BlazorWebViewInitializingEventArgs();
        BlazorWebViewInitializing?.Invoke(this, initializing);
        var environment = await CoreWebView2Environment.CreateAsync(
            initializing.BrowserExecutableFolder, initializing.UserDataFolder, initializing.EnvironmentOptions);
        await _webView.EnsureCoreWebView2Async(environment);

        var hostPage = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, HostPage.Replace('\\', Path.DirectorySeparatorChar)));
        var contentRoot = Path.GetDirectoryName(hostPage)!;
        _manager = new Manager(this, new WpfDispatcher(Dispatcher), new PhysicalFileProvider(contentRoot), Path.GetFileName(hostPage));
        BlazorWebViewInitialized?.Invoke(this, new BlazorWebViewInitializedEventArgs { WebView = _webView });

        foreach (var root in RootComponents)
            await root.AddToWebViewManagerAsync(_manager);
        _manager.Navigate(string.IsNullOrEmpty(StartPath) ? "/" : StartPath);
    }

    public async ValueTask DisposeAsync()
    {
        if (_manager is not null) await _manager.DisposeAsync();
        _manager = null;
        _webView.Dispose();
        GC.SuppressFinalize(this);
    }

    /// <summary>Joins the WebView2 to Blazor: messages both ways, and the content root served at the app origin.</summary>
    private sealed class Manager : WebViewManager
    {
        private readonly CoreWebView2 _core;

        public Manager(BlazorWebView owner, Dispatcher dispatcher, IFileProvider files, string hostPage)
            : base(owner.Services, dispatcher, new Uri(AppOrigin), files, owner.RootComponents.JSComponents, hostPage)
        {
            _core = owner._webView.CoreWebView2;
            _core.AddWebResourceRequestedFilter(AppOrigin + "*", CoreWebView2WebResourceContext.All);
            _core.WebResourceRequested += OnResourceRequested;
            _core.WebMessageReceived += (_, e) => MessageReceived(new Uri(e.Source), e.TryGetWebMessageAsString());
            _ = _core.AddScriptToExecuteOnDocumentCreatedAsync(
                "window.external = { sendMessage: m => window.chrome.webview.postMessage(m), " +
                "receiveMessage: cb => window.chrome.webview.addEventListener('message', e => cb(e.data)) };");
        }

        private void OnResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            // Paths without a file extension fall back to the host page, as client-side routes do.
            var allowFallback = Path.GetExtension(new Uri(e.Request.Uri).AbsolutePath) == string.Empty;
            if (TryGetResponseContent(e.Request.Uri, allowFallback, out var status, out var reason, out var content, out var headers))
            {
                var headerText = string.Join(Environment.NewLine, headers.Select(h => $"{h.Key}: {h.Value}"));
                e.Response = _core.Environment.CreateWebResourceResponse(content, status, reason, headerText);
            }
        }

        protected override void NavigateCore(Uri absoluteUri) => _core.Navigate(absoluteUri.AbsoluteUri);

        protected override void SendMessage(string message) => _core.PostWebMessageAsString(message);
    }

    /// <summary>Runs Blazor's work on the control's WPF dispatcher.</summary>
    private sealed class WpfDispatcher(System.Windows.Threading.Dispatcher ui) : Dispatcher
    {
        public override bool CheckAccess() => ui.CheckAccess();

        public override Task InvokeAsync(Action workItem) => ui.InvokeAsync(workItem).Task;

        public override Task InvokeAsync(Func<Task> workItem) => ui.InvokeAsync(workItem).Task.Unwrap();

        public override Task<TResult> InvokeAsync<TResult>(Func<TResult> workItem) => ui.InvokeAsync(workItem).Task;

        public override Task<TResult> InvokeAsync<TResult>(Func<Task<TResult>> workItem) => ui.InvokeAsync(workItem).Task.Unwrap();
    }
}
