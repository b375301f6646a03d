/*
 * Four enums name web-view process exits, their reasons, surface signals and the recovery to take.
 * No member has an explicit value, so each is numbered from zero in declaration order, and
 * reordering changes those numbers.
 */
namespace DorriRio.Blazor;

public enum WebViewProcessKind
	{
		BrowserProcessExited,
		RenderProcessExited,
		RenderProcessUnresponsive,
		FrameRenderProcessExited,
		UtilityProcessExited,
		SandboxHelperProcessExited,
		GpuProcessExited,
		PpapiPluginProcessExited,
		PpapiBrokerProcessExited,
		UnknownProcessExited,
		}

	public enum WebViewProcessReason
	{
		Unexpected,
		Unresponsive,
		Terminated,
		Crashed,
		LaunchFailed,
		OutOfMemory,
		ProfileDeleted,
		NormalExit,
		AbnormalExit,
		IntegrityFailure,
		}

	public enum WebViewSurfaceSignal
	{
		ShownAfterOcclusion,
		SessionUnlocked,
		PowerResumed,
		GpuProcessExited,
		}

	public enum WebViewRecoveryAction
	{
		None,
		Recreate,
		}
