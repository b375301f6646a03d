using System;
using System.Collections.Generic;

namespace DorriRio.Blazor;

/// <summary>
/// Pure desktop recovery policy for a failing WebView2 host. Owned by one
/// shell window; the login window hands its budget to the app window on
/// swap. Decisions are deterministic over (signal, visibility, browser
/// liveness).
/// </summary>
public sealed class WebViewRecoveryPolicy
{
    /// <summary>
    /// Renderer responsiveness may be a transient stall; only repeats this
    /// close past the first count as renderer wedged.
    /// </summary>
    public static readonly TimeSpan UnresponsiveSustain = TimeSpan.FromSeconds(8);

    /// <summary>
    /// A quiet gap longer than this ends a stall; a fresh stall later starts
    /// the escalation again.
    /// </summary>
    public static readonly TimeSpan UnresponsiveGap = TimeSpan.FromSeconds(20);

    /// <summary>
    /// A tight loop of failing recreations is the failure we must bound;
    /// isolated events across an hour are the system doing its job.
    /// </summary>
    public const int MaxRecreatesPerWindow = 3;

    /// <summary>
    /// Together with MaxRecreatesPerWindow this allows at most 3 recreates in any 10-minute span; a
    /// fourth inside the span reports stopped instead.
    /// </summary>
    public static readonly TimeSpan RecreateWindow = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Plain-language shell message after recovery has failed.
    /// </summary>
    public const string StoppedMessage = "This view stopped responding. Close the tab and open it again.";

    /// <summary>
    /// Timestamps of granted recreates only; pruned lazily in TryRecreate, and copied wholesale on
    /// a budget handoff.
    /// </summary>
    readonly List<DateTimeOffset> _recreates = new();
    int _unresponsive;
    DateTimeOffset? _unresponsiveSince;
    DateTimeOffset? _lastUnresponsive;
    DateTimeOffset? _hiddenSince;

    /// <summary>Classify a raw ProcessFailed event.</summary>
    public WebViewRecoveryDecision OnProcessFailed(
        WebViewProcessKind kind,
        WebViewProcessReason reason,
        DateTimeOffset now)
    {
        // A normal exit is not a failure, so it neither reports nor resets the unresponsive
        // streak.
        if (reason == WebViewProcessReason.NormalExit)
            return Silent();

        switch (kind)
        {
            case WebViewProcessKind.RenderProcessUnresponsive:
                // Responsiveness toggles on ordinary stalls; recover only on
                // repeated unresponsiveness sustained past UnresponsiveSustain.
                if (_lastUnresponsive is { } previous && now - previous > UnresponsiveGap)
                {
                    // A gap over 20 seconds since the last signal starts a fresh stall, so old
                    // repeats cannot add up across separate stalls.
                    _unresponsive = 0;
                    _unresponsiveSince = null;
                }

                _lastUnresponsive = now;
                _unresponsive++;
                _unresponsiveSince ??= now;
                // Both conditions must pass: at least two signals and 8 seconds since the first.
                // Signals at 0s and 5s wait; a third at 9s recreates, but a gap over 20s before it
                // would reset the count to 1.
                if (_unresponsive < 2 || now - _unresponsiveSince.Value < UnresponsiveSustain)
                {
                    // Report the first observation only; do not recover yet.
                    return new WebViewRecoveryDecision(WebViewRecoveryAction.None, _unresponsive == 1, false);
                }

                // Even when the budget is spent, the decision still reports, with the stopped flag
                // set.
                return TryRecreate(now, report: true);

            default:
                // Responsiveness is transient noise; any other process event
                // ends it.
                _unresponsive = 0;
                // Clearing all three fields keeps a later unresponsive signal from joining a
                // streak that another process event already ended.
                _unresponsiveSince = null;
                _lastUnresponsive = null;

                // Only loss of the browser or a renderer rebuilds the host;
                // other process failures are reported and left alone.
                if (kind is not (WebViewProcessKind.BrowserProcessExited
                    or WebViewProcessKind.RenderProcessExited
                    or WebViewProcessKind.FrameRenderProcessExited))
                    return new WebViewRecoveryDecision(WebViewRecoveryAction.None, true, false);

                // Recreating also clears the unresponsive streak, so the renderer gets a fresh
                // escalation after rebuild.
                return TryRecreate(now, report: true);
        }
    }

    /// <summary>
    /// Classify a surface-level signal (lock, resume, GPU loss) against the
    /// window's visibility, compositor liveness (null when unknown), and
    /// browser-process liveness.
    /// </summary>
    public WebViewRecoveryDecision OnSurface(
        WebViewSurfaceSignal signal,
        bool isVisible,
        bool? frontBufferAvailable,
        bool browserDead,
        TimeSpan? hiddenFor,
        DateTimeOffset now)
    {
        // Only these three signals wait while hidden; any other signal falls through to the
        // liveness checks even for a hidden window.
        if (signal is WebViewSurfaceSignal.SessionUnlocked
                  or WebViewSurfaceSignal.PowerResumed
                  or WebViewSurfaceSignal.GpuProcessExited
            // The caller owns the visibility verdict; a hidden window with a
            // live browser waits.
            && !isVisible
            && !browserDead)
            return Silent();

        // Dead browser host first: proof of death accepts a hidden verdict, so
        // GPU-loss or front-buffer recovery in background does not leave a hole
        // just because the tick saw the window hidden.
        if (browserDead || frontBufferAvailable == false)
            return TryRecreate(now, report: true);

        // A null front-buffer state counts as unknown, not lost, so it never triggers a recreate
        // by itself.
        return Silent();
    }

    /// <summary>Mark the window hidden for debounce (per-window visibility).</summary>
    public void NoteHidden(DateTimeOffset now) => _hiddenSince ??= now;

    /// <summary>Time hidden, or null when visible (no pending debounce).</summary>
    public TimeSpan? HiddenFor(DateTimeOffset now) =>
        _hiddenSince is { } since ? now - since : null;

    public void ClearHidden() => _hiddenSince = null;

    /// <summary>
    /// Hand the remaining recreate budget to the replacement policy so a window
    /// shared across ownership handoff cannot loop forever.
    /// </summary>
    public void TransferBudgetTo(WebViewRecoveryPolicy next)
    {
        ArgumentNullException.ThrowIfNull(next);
        // Clearing first makes the handoff a replacement, not a merge, so the receiver's own
        // stamps cannot double-count.
        next._recreates.Clear();
        next._recreates.AddRange(_recreates);
    }

    static WebViewRecoveryDecision Silent() =>
        new(WebViewRecoveryAction.None, false, false);

    WebViewRecoveryDecision TryRecreate(DateTimeOffset now, bool report)
    {
        // Stamps exactly 10 minutes old are still kept; only strictly older ones drop out of the
        // budget.
        _recreates.RemoveAll(stamp => now - stamp > RecreateWindow);
        if (_recreates.Count >= MaxRecreatesPerWindow)
            return new WebViewRecoveryDecision(WebViewRecoveryAction.None, report, true);

        // Recording the stamp before returning means a recreate that fails immediately still
        // spends budget, which is what bounds the loop.
        _recreates.Add(now);
        _unresponsive = 0;
        _unresponsiveSince = null;
        _lastUnresponsive = null;
        return new WebViewRecoveryDecision(WebViewRecoveryAction.Recreate, report, false);
    }
}
