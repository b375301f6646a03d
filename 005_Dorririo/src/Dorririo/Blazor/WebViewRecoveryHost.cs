using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.AspNetCore.Components.WebView.Wpf;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Win32;
using Calteto.Services;

namespace DorriRio.Blazor;

// Recovery for a BlazorWebView's browser process.
//
// WebView2 raises ProcessFailed for a failure (crash, unresponsive process,
// failed launch). A failed control is not re-initialized in place: recreation
// swaps in a FRESH host on the same route, and the old one is disposed. Each
// control is used exactly once; nothing is re-parented.
//
// A blank surface is the second channel: after a session unlock, a power
// resume or a return from occlusion, the surface is checked once it has
// settled. The decisions themselves belong to WebViewRecoveryPolicy.

internal static class WebViewRecoveryHost
{
	// Join the per-host signals with the process-wide ones, and record the
	// destined source while the browser still exists.
	public static void Attach(BlazorWebView host)
	{
		ArgumentNullException.ThrowIfNull(host);

		// One registration per host for its whole life.
		if (!Sessions.TryAdd(host, new Session()))
			return;

		host.BlazorWebViewInitialized += OnReady;
		host.IsVisibleChanged += OnVisible;

		lock (Gate)
		{
			// Dead weak references are pruned on each attach, so Live grows only with hosts that
			// are still reachable.
			Live.RemoveAll(link => !link.TryGetTarget(out _));
			Live.Add(new(host));
		}

		// The static handlers below are never removed, so they are added once per process. The
		// first Attach wins the exchange, and every later call returns here.
		if (Interlocked.Exchange(ref _hooks, 1) is 1)
			return;

		try
		{
			// A logon is treated the same as an unlock.
			SystemEvents.SessionSwitch += static (_, e) =>
				{
					if (e.Reason is SessionSwitchReason.SessionLogon or SessionSwitchReason.SessionUnlock)
						DispatchResume(WebViewSurfaceSignal.SessionUnlocked);
				};

			SystemEvents.PowerModeChanged += static (_, e) =>
				{
					if (e.Mode is PowerModes.Resume)
						DispatchResume(WebViewSurfaceSignal.PowerResumed);
				};
		}
		catch (Exception)
		{
		}
	}


	// Which instance of this host is on screen. Replacement is transparent to
	// callers: they hold the host passed in, and ask which one is alive.
	public static BlazorWebView Current(BlazorWebView host)
	{
		ArgumentNullException.ThrowIfNull(host);

		// A host that was never replaced returns itself.
		return Replacements.Current(host) as BlazorWebView ?? host;
	}


	// One handler, keyed off the control's OWN sender.
	static void OnReady(object? sender, BlazorWebViewInitializedEventArgs e)
	{
		// OnReady is one shared handler, and the host is identified only by the sender. An
		// unattached sender is ignored.
		if (sender is not BlazorWebView host || !Sessions.TryGetValue(host, out var session))
			return;

		session.Initialized = true;

		var view = e.WebView;

		// Only CoreWebView2 is read here.
		CoreWebView2? core;

		try
		{
			// Reading the core can throw InvalidOperationException. Such a host is left without
			// process-failure tracking.
			core = view.CoreWebView2;
		}
		catch (InvalidOperationException)
		{
			return;
		}

		// Without a core no handlers are added, but Initialized stays true, so BrowserDead later
		// treats this host as dead.
		if (core is null)
			return;

		// Both handlers capture the host, not the core. A failure is then resolved through the
		// host's own session.
		core.ProcessFailed += (_, args) => OnFailed(host, args);
		core.SourceChanged += (_, _) => NoteSource(host, core);
		NoteSource(host, core);
	}


	static void NoteSource(BlazorWebView host, CoreWebView2 core)
	{
		// The notification can outlive the instance that raised it.
		if (!Sessions.TryGetValue(host, out var session))
			return;

		try
		{
			// Raw destined URL - used to restore the route on recreation.
			session.LastSource = core.Source;
		}
		catch (Exception)
		{
		}
	}


	// Total: an exception escaping an event handler would land on the message
	// pump, so every failure here is reported instead.
	static void OnFailed(BlazorWebView host, CoreWebView2ProcessFailedEventArgs args)
	{
		try
		{
			OnFailedCore(host, args);
		}
		catch (Exception ex)
		{
			Report(host, ex);
		}
	}


	static void OnFailedCore(BlazorWebView host, CoreWebView2ProcessFailedEventArgs args)
	{
		// While a swap is pending or recovery has stopped, further failures are dropped without
		// reaching the policy.
		if (!Sessions.TryGetValue(host, out var session) || session.Recreating || session.Stopped)
			return;

		// A single invalid value read must not destroy the failure event.
		if (!TryMap(args, out var kind, out var reason))
		{
			Report(host, WebViewHostFailureException.ForUnknown((int)args.ProcessFailedKind,
				RawReason(args), Feature(host)));
			return;
		}

		var decision = session.Policy.OnProcessFailed(kind, reason, DateTimeOffset.UtcNow);

		// The original cause is reported before anything that follows from it.
		if (decision.Report)
			Report(host, WebViewHostFailureException.ForProcess(kind, reason, Feature(host),
				ExitCode(args)));

		if (decision.Exhausted)
		{
			// Set before the dispatch, so any failure that arrives before ShowStopped runs is
			// already ignored.
			session.Stopped = true;

			Dispatch(host, () => ShowStopped(host));
			return;
		}

		// A GPU process exit never recreates the host. It only schedules one surface check after
		// the settle delay, and the check decides.
		if (kind is WebViewProcessKind.GpuProcessExited)
		{
			Dispatch(host, () => ScheduleSurfaceCheck(host,
				WebViewSurfaceSignal.GpuProcessExited));
			return;
		}

		if (decision.Action is not WebViewRecoveryAction.Recreate)
			return;

		// Re-entrancy latch: spans the dispatched work and is cleared on every
		// path where the replacement does not take.
		session.Recreating = true;

		Dispatch(host, () => Recreate(host));
	}


	// IsVisibleChanged fires on any visibility change. A hidden host is not
	// assumed to be serviced; the time hidden is recorded and the surface is
	// checked once it is shown again.
	static void OnVisible(object sender, DependencyPropertyChangedEventArgs e)
	{
		if (sender is not BlazorWebView host || !Sessions.TryGetValue(host, out var session)
			|| session.Recreating || session.Stopped)
			return;

		var now = DateTimeOffset.UtcNow;

		if (host.IsVisible)
		{
			// HiddenFor must be read before ClearHidden. Reversed, the hidden duration would
			// always be lost. A null result means no hide was recorded, so nothing is checked.
			var hidden = session.Policy.HiddenFor(now);

			session.Policy.ClearHidden();

			if (hidden is null)
				return;

			Dispatch(host, () => ApplySurface(host,
				WebViewSurfaceSignal.ShownAfterOcclusion, hidden));
			return;
		}

		// Records only - no work on the fast path.
		session.Policy.NoteHidden(now);
	}


	// Session unlock and power resume both come here, for every live host.
	static void DispatchResume(WebViewSurfaceSignal signal)
	{
		foreach (var host in Snapshot())
			Dispatch(host, () => ScheduleSurfaceCheck(host, signal));
	}


	// One check per signal after it has settled, not a prolonged poll.
	static void ScheduleSurfaceCheck(BlazorWebView host, WebViewSurfaceSignal signal)
	{
		// The timer is one-shot because the tick stops it. A signal yields exactly one check, 500
		// ms later, at Background priority on the host's dispatcher.
		var settle = new DispatcherTimer(DispatcherPriority.Background, host.Dispatcher)
		{
			Interval = TimeSpan.FromMilliseconds(500),
		};

		settle.Tick += (_, _) =>
			{
				settle.Stop();

				ApplySurface(host, signal, null);
			};

		settle.Start();
	}


	// Total for the same reason OnFailed is.
	static void ApplySurface(BlazorWebView host, WebViewSurfaceSignal signal, TimeSpan? hiddenFor)
	{
		try
		{
			ApplySurfaceCore(host, signal, hiddenFor);
		}
		catch (Exception ex)
		{
			Report(host, ex);
		}
	}


	// Re-read at the moment the deferred work runs - never a result captured
	// when the trigger was dispatched.
	static void ApplySurfaceCore(BlazorWebView host, WebViewSurfaceSignal signal, TimeSpan? hiddenFor)
	{
		if (!Sessions.TryGetValue(host, out var session) || session.Recreating || session.Stopped)
			return;

		// Only the host that is currently on screen and still loaded is checked.
		if (Current(host) is not { } current || !ReferenceEquals(current, host) || !host.IsLoaded)
			return;

		var decision = session.Policy.OnSurface(signal, host.IsVisible,
			FrontBuffer(host), BrowserDead(host, session), hiddenFor, DateTimeOffset.UtcNow);

		if (decision.Report)
			Report(host, WebViewHostFailureException.ForSurface(signal, Feature(host)));

		if (decision.Exhausted)
		{
			session.Stopped = true;

			ShowStopped(host);
			return;
		}

		if (decision.Action is not WebViewRecoveryAction.Recreate)
			return;

		// Latch taken here, cleared in Recreate's no-op exits.
		session.Recreating = true;

		Recreate(host);
	}


	static void Recreate(BlazorWebView dead)
	{
		if (!Sessions.TryGetValue(dead, out var session))
			return;

		// replaced is set only after the swap, so the catch can tell whether the latch is still
		// owned here.
		var replaced = false;

		try
		{
			RecreateCore(dead, session, ref replaced);
		}
		catch (Exception ex)
		{
			// A swap that never took must release the latch: left set, every
			// failure after it drops and recovery is permanently dead.
			if (!replaced)
				session.Recreating = false;

			Report(dead, ex);
		}
	}


	static void RecreateCore(BlazorWebView dead, Session session, ref bool replaced)
	{
		// An unloaded host is not swapped. The latch is released so later signals can still act.
		if (!dead.IsLoaded)
		{
			session.Recreating = false;
			return;
		}

		// Default host page when none is set.
		var fresh = new BlazorWebView
		{
			HostPage = string.IsNullOrWhiteSpace(dead.HostPage)
				? "wwwroot\\index.html"
				: dead.HostPage,
			StartPath = WebViewHostRestore.StartPath(session.LastSource, dead.StartPath),
		};

		// Layout carried over: alignment, visibility, margin, size and limits.
		fresh.HorizontalAlignment = dead.HorizontalAlignment;
		fresh.VerticalAlignment   = dead.VerticalAlignment;
		fresh.Visibility = dead.Visibility;
		fresh.Margin = dead.Margin;
		fresh.Width = dead.Width;
		fresh.Height = dead.Height;
		fresh.MinWidth = dead.MinWidth;
		fresh.MinHeight = dead.MinHeight;
		fresh.MaxWidth = dead.MaxWidth;
		fresh.MaxHeight = dead.MaxHeight;

		// Grid attached values are copied even outside a Grid. There they stay at their defaults:
		// row 0, span 1.
		Grid.SetRow(fresh, Grid.GetRow(dead));
		Grid.SetColumn(fresh, Grid.GetColumn(dead));
		Grid.SetRowSpan(fresh, Grid.GetRowSpan(dead));
		Grid.SetColumnSpan(fresh, Grid.GetColumnSpan(dead));

		// Carrying the same provider across keeps the replacement on one
		// service lifetime.
		if (dead.Services is not null)
			fresh.Services = dead.Services;

		foreach (var root in dead.RootComponents)
		{
			fresh.RootComponents.Add(new()
			{
				Selector = root.Selector,
				ComponentType = root.ComponentType,

				// A FRESH map per root, so the dying host cannot mutate the
				// replacement's parameters after creation.
				Parameters = CopyParameters(root.Parameters),
			});
		}

		// Called after the roots are copied and before the replacement enters the tree.
		HostClarity.Prepare(fresh);

		// Swap only while the dead host is still hosted.
		if (!Replace(dead, fresh))
		{
			session.Recreating = false;
			return;
		}

		replaced = true;

		// Unhook and link the replacement before the dead host is released.
		dead.BlazorWebViewInitialized -= OnReady;
		dead.IsVisibleChanged -= OnVisible;

		Replacements.Link(dead, fresh);

		// A fresh session exists here only if the replacement was attached already. Otherwise no
		// budget is transferred.
		if (Sessions.TryGetValue(fresh, out var freshSession))
			session.Policy.TransferBudgetTo(freshSession.Policy);

		// The release is not awaited. Release swallows its own exceptions, so nothing escapes to
		// the caller.
		_ = Release(dead);
	}


	static async Task Release(BlazorWebView dead)
	{
		try
		{
			// Disposing the old host is what actually terminates its WebView2.
			await dead.DisposeAsync();
		}
		catch (Exception)
		{
		}
	}


	// Three hosting shapes: a Panel's Children, a ContentControl's Content and
	// a Decorator's Child. Returning false when none applies is not a failure:
	// the host may not be hosted at all.
	static bool Replace(BlazorWebView dead, BlazorWebView fresh)
	{
		switch (dead.Parent)
		{
			case Panel panel:
			{
				// The replacement is inserted at the same index, which keeps the sibling order and
				// the layout slot.
				var index = panel.Children.IndexOf(dead);

				if (index < 0)
					return false;

				panel.Children.RemoveAt(index);
				panel.Children.Insert(index, fresh);
				return true;
			}

			// These patterns match only when the host is the direct content or child. Anything
			// else falls through to false.
			case ContentControl { Content: var content } pane when ReferenceEquals(content, dead):
				pane.Content = fresh;
				return true;

			case Decorator { Child: var child } border when ReferenceEquals(child, dead):
				border.Child = fresh;
				return true;

			default:
				return false;
		}
	}


	// Only while the failed host is still hosted.
	static void ShowStopped(BlazorWebView host)
	{
		if (!host.IsLoaded)
			return;

		var message = new TextBlock
		{
			Text = "This view stopped responding. Close the tab and open it again.",
			Margin = new(16),
			TextWrapping = TextWrapping.Wrap,

			// Failed text belongs at the host's own top-left origin.
			VerticalAlignment = VerticalAlignment.Top,
			HorizontalAlignment = HorizontalAlignment.Left,
		};

		switch (host.Parent)
		{
			case Panel { Children: var children } panel:
				// The message is appended at the end of Children, not at the host's former index.
				children.Remove(host);
				children.Add(message);
				break;

			case ContentControl pane when ReferenceEquals(pane.Content, host):
				pane.Content = message;
				break;

			case Decorator border when ReferenceEquals(border.Child, host):
				border.Child = message;
				break;
		}
	}


	// Falls back to ErrorServiceFactory.Current when the host has no service
	// provider. A reporter must not throw.
	static void Report(BlazorWebView host, Exception exception)
	{
		try
		{
			// A host without services, or without an IErrorService, falls back to the process-wide
			// service.
			var errors = host.Services?.GetService<IErrorService>() ?? ErrorServiceFactory.Current;

			// The returned task is not awaited, so a fault inside it is not seen by this catch.
			errors.SendAsync(exception);
		}
		catch (Exception ex)
		{
			_ = ex;
		}
	}


	// The feature name of the first root component that yields one.
	static string? Feature(BlazorWebView host)
	{
		foreach (var root in host.RootComponents)
		{
			// The parameters are passed as a copy, so the callee never holds the host's live map.
			var feature = WebViewHostRestore.Feature(root.ComponentType?.Name, AsMap(root.Parameters));

			if (!string.IsNullOrWhiteSpace(feature))
				return feature;
		}

		return null;
	}


	// Snapshot - the live dictionary belongs to the host.
	static IReadOnlyDictionary<string, object?>? AsMap(IDictionary<string, object?>? parameters)
		=> parameters is null ? null : new Dictionary<string, object?>(parameters);


	// A new dictionary, or null when there is nothing to copy: the replacement
	// never shares the dying host's map.
	static IDictionary<string, object?>? CopyParameters(IDictionary<string, object?>? parameters)
	{
		// An empty map becomes null, the same as no map.
		return parameters is null or { Count: 0 }
			? null
			: new Dictionary<string, object?>(parameters);
	}


	// Only knowable once Initialized has fired.
	static bool BrowserDead(BlazorWebView host, Session session)
	{
		if (!session.Initialized)
			return false;

		var view = host.WebView;

		// Once initialization has fired, a missing WebView or core counts as a dead browser.
		if (view is null)
			return true;

		try
		{
			return view.CoreWebView2 is null;
		}
		catch (InvalidOperationException)
		{
			return true;
		}
	}


	// null = could not be determined.
	static bool? FrontBuffer(BlazorWebView host)
	{
		// This is null when there is no WebView or no D3DImage is found. That is distinct from
		// false.
		return host.WebView is { } view ? FindD3D(view)?.IsFrontBufferAvailable : null;
	}


	// The composition image is searched in the control's visual tree, so the
	// D3DImage itself can be read rather than assumed.
	static D3DImage? FindD3D(DependencyObject node)
	{
		// The search is depth-first and returns the first Image whose source is a D3DImage.
		for (var i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
		{
			var child = VisualTreeHelper.GetChild(node, i);

			if (child is Image image && image.Source is D3DImage composition)
				return composition;

			if (FindD3D(child) is { } found)
				return found;
		}

		return null;
	}


	static bool TryMap(CoreWebView2ProcessFailedEventArgs args, out WebViewProcessKind kind,
		out WebViewProcessReason reason)
	{
		var rawKind   = (int)args.ProcessFailedKind;
		var rawReason = RawReason(args);

		// An unknown kind makes the mapping fail. The out values are placeholders only, and the
		// caller reports the raw values instead.
		if (!Enum.IsDefined(typeof(WebViewProcessKind), rawKind))
		{
			kind   = WebViewProcessKind.BrowserProcessExited;
			reason = WebViewProcessReason.Unexpected;
			return false;
		}

		kind   = (WebViewProcessKind)rawKind;
		// An unknown reason still maps successfully, as Unexpected. Only the kind can reject the
		// event.
		reason = Enum.IsDefined(typeof(WebViewProcessReason), rawReason)
			? (WebViewProcessReason)rawReason
			: WebViewProcessReason.Unexpected;

		return true;
	}


	static int RawReason(CoreWebView2ProcessFailedEventArgs args)
	{
		try
		{
			// The 0 returned when unsupported goes through the same defined-value check as any
			// other reason.
			return (int)args.Reason;
		}
		catch (NotImplementedException)
		{
			// Not supported by the installed runtime.
			return 0;
		}
	}


	static int? ExitCode(CoreWebView2ProcessFailedEventArgs args)
	{
		try
		{
			return args.ExitCode;
		}
		catch (NotImplementedException)
		{
			// Not supported by the installed runtime.
			return null;
		}
	}


	// Work runs on the view's own dispatcher. A dispatcher that cannot
	// schedule must never let an exception escape an event handler.
	static void Dispatch(BlazorWebView host, Action work)
	{
		try
		{
			// Once the dispatcher is shutting down, the work is dropped silently.
			if (host.Dispatcher.HasShutdownStarted)
				return;

			// The work is queued at Background priority and not awaited, so the event handler
			// returns at once.
			_ = host.Dispatcher.InvokeAsync(work, DispatcherPriority.Background);
		}
		catch (Exception ex)
		{
			// Shutdown/context races are expected; a reporter must not throw.
			_ = ex;
		}
	}


	static List<BlazorWebView> Snapshot()
	{
		lock (Gate)
		{
			// Compaction is bounded to the same critical section as all other
			// access; callers receive a plain list and never observe a mutable
			// registry.
			var live = new List<BlazorWebView>();

			// Pruning happens under the same lock as Attach, so the two never compact the list
			// concurrently.
			Live.RemoveAll(link => !link.TryGetTarget(out _));

			foreach (var link in Live)
			{
				if (link.TryGetTarget(out var host))
					live.Add(host);
			}

			return live;
		}
	}


	static int _hooks;

	static readonly ConditionalWeakTable<BlazorWebView, Session> Sessions = [];
	static readonly WebViewReplacementMap Replacements = new();

	static readonly List<WeakReference<BlazorWebView>> Live = [];
	static readonly object Gate = new();


	// Per-control state. The latch (Recreating) is checked by BOTH paths -
	// a surface decision and a ProcessFailed callback can be in flight together.
	sealed class Session
	{
		public WebViewRecoveryPolicy Policy { get; } = new();

		public string? LastSource { get; set; }
		public bool Initialized { get; set; }
		public bool Recreating { get; set; }
		public bool Stopped { get; set; }
	}
}
