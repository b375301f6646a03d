/*
 * Exercises the policy that tells a WebView2 host whether to recreate the view after a process
 * failure or surface signal, whether to report it, and when its recreate budget is used up. The
 * policy keeps state across calls: the recreates inside a ten-minute window and the start of the
 * current renderer stall. TransferBudgetTo hands that recreate history to another policy. Every
 * time comes from the at argument, anchored on T0, so no test depends on the real clock.
 */
using DorriRio.Blazor;

namespace DorriRio.Tests.Tasks;

/// <summary>The hybrid tabs' WebView2 crash recovery (WebViewRecoveryHost asks this policy).</summary>
public class WebViewRecoveryPolicyTests
{
    static readonly DateTimeOffset T0 = new(2026, 5, 5, 8, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// A renderer exit with reason Crashed, which is the case that spends the recreate budget.
    /// </summary>
    static WebViewRecoveryDecision Crash(WebViewRecoveryPolicy p, DateTimeOffset at) =>
        p.OnProcessFailed(WebViewProcessKind.RenderProcessExited, WebViewProcessReason.Crashed, at);

    [Fact]
    public void Three_recreates_in_ten_minutes_then_the_view_is_reported_stopped_until_the_window_moves_on()
    {
        var p = new WebViewRecoveryPolicy();
        for (int i = 0; i < 3; i++)
            Assert.Equal(WebViewRecoveryAction.Recreate, Crash(p, T0.AddMinutes(i)).Action);

        // At minute 9, all three recreates from minutes 0 to 2 still lie within ten minutes, so
        // the fourth crash gets no recreate and is reported as exhausted.
        var fourth = Crash(p, T0.AddMinutes(9));
        Assert.Equal(WebViewRecoveryAction.None, fourth.Action);
        Assert.True(fourth.Exhausted);
        Assert.True(fourth.Report);

        // The first recreate is more than ten minutes old: one slot is free again.
        var later = Crash(p, T0.AddMinutes(10).AddSeconds(1));
        // The refused crash at minute 9 took no slot, because only the recreates at minutes 1 and
        // 2 remain in the window and this crash is allowed as the third.
        Assert.Equal(WebViewRecoveryAction.Recreate, later.Action);
        Assert.False(later.Exhausted);
    }

    [Fact]
    public void The_budget_passes_to_the_window_that_takes_the_view_over()
    {
        var login = new WebViewRecoveryPolicy();
        for (int i = 0; i < 3; i++) Crash(login, T0.AddMinutes(i));
        var shell = new WebViewRecoveryPolicy();

        // Three crashes used up the login policy's window. After the transfer, the shell policy's
        // first crash is already exhausted.
        login.TransferBudgetTo(shell);

        Assert.True(Crash(shell, T0.AddMinutes(4)).Exhausted);
    }

    [Fact]
    public void An_unresponsive_renderer_is_recreated_only_when_the_stall_lasts()
    {
        var p = new WebViewRecoveryPolicy();
        WebViewRecoveryDecision Stall(double seconds) =>
            p.OnProcessFailed(WebViewProcessKind.RenderProcessUnresponsive, WebViewProcessReason.Unresponsive, T0.AddSeconds(seconds));

        // A first stall is reported but not acted on. At 5 seconds it still waits, and by 9
        // seconds the stall has lasted long enough to recreate.
        var first = Stall(0);
        Assert.Equal(WebViewRecoveryAction.None, first.Action);
        Assert.True(first.Report);
        Assert.Equal(WebViewRecoveryAction.None, Stall(5).Action);
        Assert.Equal(WebViewRecoveryAction.Recreate, Stall(9).Action);

        // A gap of more than twenty seconds starts a fresh stall.
        Stall(40);
        // The stall at 40 came 31 seconds after the one at 9 and began afresh. This one comes 21
        // seconds after 40, so it also starts a fresh stall: it is reported with no action, and 9
        // seconds later, at 70, it recreates.
        var afterGap = Stall(61);
        Assert.Equal(WebViewRecoveryAction.None, afterGap.Action);
        Assert.True(afterGap.Report);
        Assert.Equal(WebViewRecoveryAction.Recreate, Stall(70).Action);
    }

    [Fact]
    public void Other_process_failures_and_normal_exits_leave_the_view_alone()
    {
        var p = new WebViewRecoveryPolicy();
        // A GPU process crash is reported but does not recreate the view.
        var gpu = p.OnProcessFailed(WebViewProcessKind.GpuProcessExited, WebViewProcessReason.Crashed, T0);
        Assert.Equal(WebViewRecoveryAction.None, gpu.Action);
        Assert.True(gpu.Report);

        // A normal browser exit is neither acted on nor reported.
        var normal = p.OnProcessFailed(WebViewProcessKind.BrowserProcessExited, WebViewProcessReason.NormalExit, T0);
        Assert.Equal(WebViewRecoveryAction.None, normal.Action);
        Assert.False(normal.Report);
    }

    [Fact]
    public void A_surface_signal_waits_while_hidden_and_recreates_when_the_browser_or_front_buffer_is_lost()
    {
        var p = new WebViewRecoveryPolicy();
        // A hidden view after an unlock, with the browser alive, waits even though the front
        // buffer is reported lost.
        Assert.Equal(WebViewRecoveryAction.None,
            p.OnSurface(WebViewSurfaceSignal.SessionUnlocked, isVisible: false, frontBufferAvailable: false, browserDead: false, null, T0).Action);
        // A null front-buffer state does not trigger a recreate for a visible view, while a
        // definite false on the next call does.
        Assert.Equal(WebViewRecoveryAction.None,
            p.OnSurface(WebViewSurfaceSignal.PowerResumed, isVisible: true, frontBufferAvailable: null, browserDead: false, null, T0).Action);
        Assert.Equal(WebViewRecoveryAction.Recreate,
            p.OnSurface(WebViewSurfaceSignal.PowerResumed, isVisible: true, frontBufferAvailable: false, browserDead: false, null, T0).Action);
        // A dead browser forces a recreate even while the view is hidden.
        Assert.Equal(WebViewRecoveryAction.Recreate,
            p.OnSurface(WebViewSurfaceSignal.SessionUnlocked, isVisible: false, frontBufferAvailable: true, browserDead: true, null, T0).Action);
    }
}
