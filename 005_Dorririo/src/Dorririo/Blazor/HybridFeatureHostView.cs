/*
 * Hosts one feature that can show its classic WPF view, its Blazor version, or both. A change to
 * the DataContext or to the view model's properties funnels into ApplyHostState. That method first
 * binds the classic view located for ClassicViewModel, then creates or updates the shared
 * BlazorWebView and passes the view model's sessions to it as component parameters.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Cards.Micro;
using Microsoft.AspNetCore.Components.WebView.Wpf;
using DorriRio.Blazor;
using Calteto.Repository;
using Calteto.UI.Tools.BaseControls;

namespace DorriRio.Blazor;

/// <summary>Hybrid native host for a feature migrated one-at-a-time onto the Blazor window.</summary>
public partial class HybridFeatureHostView : BaseUserControl, ILocatorConstructor
{
    private readonly ILocator _locator;
    private bool _classicBound;
    private BlazorWebView _blazorHost;

    public HybridFeatureHostView(ILocator loc)
    {
        _locator = loc;
        InitializeComponent();
        // The view model can change after construction, and Loaded can fire before or after it is
        // set, so both events re-apply the host state.
        DataContextChanged += OnDataContextChanged;
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e) => ApplyHostState();

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Unsubscribing from the old view model stops its later changes from driving this view.
        // Clearing _classicBound makes the next pass bind a fresh classic view.
        if (e.OldValue is HybridFeatureHostViewModel oldVm)
            oldVm.PropertyChanged -= OnViewModelPropertyChanged;
        if (e.NewValue is HybridFeatureHostViewModel vm)
            vm.PropertyChanged += OnViewModelPropertyChanged;
        _classicBound = false;
        ApplyHostState();
    }

    private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // A null property name means that all properties changed. A new feature key or classic
        // view model forces the classic view to rebind.
        if (e.PropertyName is nameof(HybridFeatureHostViewModel.FeatureKey) or nameof(HybridFeatureHostViewModel.ClassicViewModel) or null)
        {
            _classicBound = false;
            ApplyHostState();
        }
        else if (e.PropertyName == nameof(HybridFeatureHostViewModel.UseBlazorUi))
        {
            // UseBlazorUi only switches the WebView's visibility, so the classic view is left
            // bound.
            ApplyHostState();
        }
    }

    private void ApplyHostState()
    {
        if (DataContext is not HybridFeatureHostViewModel vm)
            return;
        EnsureClassicView(vm);
        EnsureBlazorRoot(vm);
    }

    private void EnsureClassicView(HybridFeatureHostViewModel vm)
    {
        // This returns early only while a view is both bound and still present. When Content was
        // cleared, the view model is checked again on the next pass.
        if (_classicBound && ClassicHost.Content is not null)
            return;
        if (vm.IsBlazorOnly || vm.ClassicViewModel is null)
        {
            ClassicHost.Content = null;
            _classicBound = vm.IsBlazorOnly || vm.ClassicViewModel is null;
            return;
        }

        var view = BootStrapper.LocateAndSetView(vm.ClassicViewModel, _locator);
        ClassicHost.Content = view;
        _classicBound = true;
    }

    private void EnsureBlazorRoot(HybridFeatureHostViewModel vm)
    {
        // No WebView is ever created while hybrid mode is off, so such a feature shows only its
        // classic view.
        if (!vm.IsBlazorHybridEnabled)
            return;

        // The WebView is created once, so its StartPath keeps the first view model's feature key.
        // Later view models only update the component parameters passed to Ensure.
        _blazorHost ??= CreateBlazorHost(vm);
        var blazorHost = WebViewRecoveryHost.Current(_blazorHost);
        // Hiding the WebView with Collapsed keeps it and its Blazor state alive while the classic
        // UI is shown.
        blazorHost.Visibility = vm.UseBlazorUi ? Visibility.Visible : Visibility.Collapsed;
        BlazorAppRoot.Ensure(blazorHost.RootComponents, typeof(HybridFeatureHost), new Dictionary<string, object>
        {
            [nameof(HybridFeatureHost.FeatureKey)] = vm.FeatureKey,
            [nameof(HybridFeatureHost.ClassicViewModel)] = vm.ClassicViewModel,
            [nameof(HybridFeatureHost.SandboxSession)] = vm.SandboxSession,
            [nameof(HybridFeatureHost.TimeCardsSession)] = vm.TimeCardsSession,
            [nameof(HybridFeatureHost.TimeTicketsSession)] = vm.TimeTicketsSession,
            [nameof(HybridFeatureHost.JobBillingsSession)] = vm.JobBillingsSession,
            [nameof(HybridFeatureHost.UsersSession)] = vm.UsersSession,
            [nameof(HybridFeatureHost.StandardJobRequirementsSession)] = vm.StandardJobRequirementsSession,
            [nameof(HybridFeatureHost.ProspectEditorSession)] = vm.ProspectEditorSession,
        });
    }

    /// <summary>
    /// For example, a FeatureKey of "tasks/my" gives a StartPath of "/tasks/my".
    /// </summary>
    private BlazorWebView CreateBlazorHost(HybridFeatureHostViewModel vm)
    {
        // The start path is the feature's route, which pages that pick their view model by route
        // (the task pages: tasks, tasks/my, tasks/followup) read.
        var web = new BlazorWebView { HostPage = "wwwroot\\index.html", StartPath = "/" + vm.FeatureKey };
        HostClarity.Prepare(web);
        web.Services = vm.BlazorServices;
        // Inserting at index 1 draws the WebView above the grid's first child and below any
        // children after it.
        RootGrid.Children.Insert(1, web);
        return web;
    }
}
