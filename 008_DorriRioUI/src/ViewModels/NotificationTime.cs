using Cards.Documents;

namespace Dorririo.UI.ViewModels;

/// <summary>List-row time phrasing: relative within the last hour, otherwise the time or date
/// in the viewer's zone.</summary>
public static class NotificationTime {
	/// <param name="createdUtc">CreatedUtc from the document.</param>
	/// <param name="nowUtc">The current UTC time.</param>
	/// <param name="zone">The time zone to display in.</param>
	public static string Describe(DateTime? createdUtc, DateTime nowUtc, TimeZoneInfo zone) {
		if (createdUtc is not { } utc) return string.Empty;
		utc = CardsNotificationFeed.ToUtc(utc);
		nowUtc = CardsNotificationFeed.ToUtc(nowUtc);
		var age = nowUtc - utc;
		// A future timestamp gives a negative age and so also reads as "Just now".
		if (age < TimeSpan.FromMinutes(1)) return "Just now";
		// Whole minutes, truncated; an age of 59.9 minutes shows "59 min ago".
		if (age < TimeSpan.FromHours(1)) return $"{(int)age.TotalMinutes} min ago";
		var local = TimeZoneInfo.ConvertTimeFromUtc(utc, zone);
		// Today is taken in the viewer's zone, so "Yesterday" follows local midnight rather than
		// UTC midnight.
		var today = TimeZoneInfo.ConvertTimeFromUtc(nowUtc, zone).Date;
		// The invariant culture keeps month names and AM/PM in English whatever the server culture
		// is.
		var inv = System.Globalization.CultureInfo.InvariantCulture;
		if (local.Date == today) return local.ToString("h:mm tt", inv);
		if (local.Date == today.AddDays(-1)) return "Yesterday " + local.ToString("h:mm tt", inv);
		return local.Year == today.Year
			? local.ToString("MMM d", inv)
			: local.ToString("MMM d, yyyy", inv);
	}

	/// <summary>Hover title: the full date and time in the given zone.</summary>
	public static string Full(DateTime? createdUtc, TimeZoneInfo zone) =>
		createdUtc is { } utc
			? TimeZoneInfo.ConvertTimeFromUtc(CardsNotificationFeed.ToUtc(utc), zone)
				.ToString("MMM d, yyyy h:mm tt", System.Globalization.CultureInfo.InvariantCulture)
			: string.Empty;
}
