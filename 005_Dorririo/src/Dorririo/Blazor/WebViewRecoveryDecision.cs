namespace DorriRio.Blazor;

// The outcome of one recovery decision: what to do, whether to report it,
// and whether the recovery budget is spent.
public readonly record struct WebViewRecoveryDecision(
	WebViewRecoveryAction Action,
	bool Report,
	bool Exhausted);
