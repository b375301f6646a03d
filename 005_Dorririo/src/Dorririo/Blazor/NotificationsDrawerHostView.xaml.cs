/*
 * Slides a notifications sheet in and out over a scrim, following the view model's IsOpen flag.
 * Attach subscribes to the current view model and applies its state without animation, while later
 * IsOpen changes are queued on the dispatcher and applied with animation. Apply creates the Blazor
 * host on the first open and bumps a generation counter on each transition. A close collapses the
 * surface only if its completion belongs to the latest transition. Escape and scrim clicks ask the
 * view model to close.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.AspNetCore.Components.WebView.Wpf;
using DorriRio.Blazor;
using Dorririo.UI.ViewModels;
using Micro = Cards.Micro;

namespace DorriRio.Blazor;

/// <summary>
/// Native presentation surface for the notifications drawer. The surface is
/// collapsed whenever closed, prepared before opening, and creates its
/// BlazorWebView on first open.
/// </summary>
public partial class NotificationsDrawerHostView : UserControl
{
	private NotificationsViewModel? _vm;
	private bool _shown;
	/// <summary>
	/// Each open or close increments this counter, and a close completion compares the value it
	/// captured against it.
	/// </summary>
	private int _generation;
	private BlazorWebView? _blazorHost;
	/// <summary>
	/// Set only after the root component is ensured, so an open without the services resource
	/// retries on the next open.
	/// </summary>
	private bool _rooted;

	public NotificationsDrawerHostView()
	{
		InitializeComponent();
		Sheet.Width = NotificationsDrawerMotion.Width;
		SheetShift.X = NotificationsDrawerMotion.ClosedOffset(Sheet.Width);

		DataContextChanged += (_, e) => Attach(e.NewValue as NotificationsViewModel);
		PreviewKeyDown += OnPreviewKeyDown;
	}

	/// <summary>True while the surface is visible.</summary>
	public bool IsShowing
		=> Visibility == Visibility.Visible;

	/// <summary>The sheet's own rectangle.</summary>
	public FrameworkElement SheetElement
		=> Sheet;

	private void Attach(NotificationsViewModel? vm)
	{
		if (ReferenceEquals(vm, _vm))
			return;

		if (_vm is not null)
			_vm.PropertyChanged -= OnViewModelPropertyChanged;

		_vm = vm;

		if (vm is not null)
			vm.PropertyChanged += OnViewModelPropertyChanged;

		// Pick up the current state without animating a drawer that was already open.
		Apply(vm?.IsOpen ?? false, animate: false);
	}

	private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName != nameof(NotificationsViewModel.IsOpen))
			return;

		// The queued Apply reads IsOpen when it runs, so if several changes queue up, each one
		// applies the latest value.
		_ = Dispatcher.InvokeAsync(() => Apply(_vm?.IsOpen ?? false, animate: true), DispatcherPriority.Normal);
	}

	private void Apply(bool open, bool animate)
	{
		// Repeated requests for the current state are ignored, so the generation moves only on
		// real transitions.
		if (open == _shown)
			return;

		_shown = open;
		var generation = ++_generation;
		// Animation is dropped when client-area animation is off or rendering is tier 0. Duration
		// then returns zero and Slide jumps straight to the end state.
		animate &= SystemParameters.ClientAreaAnimation && RenderCapability.Tier > 0;
		var duration = NotificationsDrawerMotion.Duration(open, animate);

		if (open)
		{
			EnsureBlazor();
			Visibility = Visibility.Visible;
			IsHitTestVisible = true;
			Slide(0, 1, duration,
				new CubicEase { EasingMode = EasingMode.EaseOut }, null);
			// Focus waits for Input priority, and FocusPanel rechecks _shown in case the drawer
			// closed in between.
			Dispatcher.InvokeAsync(FocusPanel, DispatcherPriority.Input);
			return;
		}

		// Return focus to the window before the surface disappears.
		IsHitTestVisible = false;
		if (IsKeyboardFocusWithin)
			(Window.GetWindow(this) as Window)?.Focus();

		var closeOffset = NotificationsDrawerMotion.ClosedOffset(Sheet.Width);
		Slide(closeOffset, 0, duration,
			new CubicEase { EasingMode = EasingMode.EaseIn },
			() =>
			{
				// Open (1), close (2), open (3), close (4): the close-2 completion sees 2 ≠ 4 and
				// leaves the surface visible, and only close 4 collapses it.
				if (NotificationsDrawerMotion.ShouldCollapse(generation, _generation, _shown))
					Visibility = Visibility.Collapsed;
			});
	}

	private void Slide(double x, double scrimOpacity, TimeSpan duration,
		IEasingFunction easing, Action? onDone)
	{
		if (duration <= TimeSpan.Zero)
		{
			// No animation: clear any running one on the transform and the scrim.
			SheetShift.BeginAnimation(TranslateTransform.XProperty, null);
			SheetShift.X = x;
			Scrim.BeginAnimation(UIElement.OpacityProperty, null);
			Scrim.Opacity = scrimOpacity;
			onDone?.Invoke();
			return;
		}

		var slide = new DoubleAnimation(x, new Duration(duration)) { EasingFunction = easing };
		// Only the sheet's slide reports completion; the scrim fades over the same duration.
		if (onDone is not null)
			slide.Completed += (_, _) => onDone();
		SheetShift.BeginAnimation(TranslateTransform.XProperty, slide);
		Scrim.BeginAnimation(UIElement.OpacityProperty,
			new DoubleAnimation(scrimOpacity, new Duration(duration)));
	}

	private void FocusPanel()
	{
		if (!_shown)
			return;

		// Give WPF keyboard focus to the hosted browser surface, not just the
		// wrapper.
		if (_blazorHost is not null
			&& WebViewRecoveryHost.Current(_blazorHost).WebView is { } webView)
		{
			webView.Focus();
		}
		else
		{
			WebHost.Focus();
		}
	}

	private void OnScrimMouseDown(object sender, MouseButtonEventArgs e)
	{
		e.Handled = true;
		_vm?.Close();
	}

	private void OnPreviewKeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key != Key.Escape || !_shown)
			return;

		e.Handled = true;
		_vm?.Close();
	}

	private void EnsureBlazor()
	{
		if (_rooted)
			return;

		if (Application.Current?.TryFindResource("services") is not IServiceProvider services)
			return;

		_blazorHost ??= CreateBlazorHost(services);

		BlazorAppRoot.Ensure(
			WebViewRecoveryHost.Current(_blazorHost).RootComponents,
			typeof(NotificationsDrawerRoot),
			null);
		_rooted = true;
	}

	private BlazorWebView CreateBlazorHost(IServiceProvider services)
	{
		var host = new BlazorWebView
		{
			HostPage = "wwwroot\\index.html",
			HorizontalAlignment = HorizontalAlignment.Stretch,
			VerticalAlignment = VerticalAlignment.Stretch,
		};
		HostClarity.Prepare(host);
		host.Services = services;
		WebHost.Children.Add(host);
		return host;
	}
}
