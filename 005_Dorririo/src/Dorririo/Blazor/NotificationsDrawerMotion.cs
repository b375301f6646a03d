using System;

namespace DorriRio.Blazor;

/// <summary>
/// Timing and guard rules for the drawer's WPF-owned slide. The host animates
/// one TranslateTransform/opacity pair; these are the only timings.
/// </summary>
public static class NotificationsDrawerMotion
{
	public static readonly TimeSpan OpenDuration = TimeSpan.FromMilliseconds(220);
	public static readonly TimeSpan CloseDuration = TimeSpan.FromMilliseconds(180);

	public const double Width = 380;
	public const double ShadowWidth = 12;

	/// <summary>
	/// A negative width clamps to zero; the default 380 width gives -(380 + 12) = -392.
	/// </summary>
	public static double ClosedOffset(double width)
		=> -(Math.Max(width, 0) + ShadowWidth);

	/// <summary>
	/// Accessibility and render capability change only the duration, not the
	/// visible end state.
	/// </summary>
	public static TimeSpan Duration(bool opening, bool animate)
		=> animate
			? opening ? OpenDuration : CloseDuration
			: TimeSpan.Zero;

	/// <summary>
	/// A rapid close-open-close sequence leaves stale completions in flight.
	/// Only the latest close may collapse the surface.
	/// </summary>
	public static bool ShouldCollapse(int closeGeneration, int currentGeneration, bool isOpen)
		=> !isOpen && closeGeneration == currentGeneration;
}
