/*
 * Flattens a CardsNotification document into an immutable grid row, normalising blank strings and
 * converting the created time to UTC.
 */
using System;
using Cards.Documents;

namespace Dorririo.UI.ViewModels;

/// <summary>Row model for web notification grids (aligned with <see cref="CardsNotification"/>).</summary>
public sealed record NotificationItem(
    string Id,
    string Description,
    string? From,
    DateTime? CreatedUtc,
    DateTime SortUtc,
    bool Read,
    string? DocumentId)
{
    public static NotificationItem FromDocument(CardsNotification n)
    {
        var id = n.Id;
        var description = n.Description ?? string.Empty;
        // From is null when CreatedBy is null or its text is blank, so the grid never shows
        // whitespace as a sender.
        var from = string.IsNullOrWhiteSpace(n.CreatedBy?.ToString()) ? null : n.CreatedBy?.ToString();
        // CreatedUtc stays null when the document has no createdOn; SortUtc below is computed by
        // SortStamp from the whole document.
        var created = n.createdOn.HasValue ? CardsNotificationFeed.ToUtc(n.createdOn.Value) : (DateTime?)null;
        var sort = CardsNotificationFeed.SortStamp(n);
        // A blank DocumentId becomes null, while a missing Description becomes an empty string.
        var doc = string.IsNullOrWhiteSpace(n.DocumentId) ? null : n.DocumentId;
        return new NotificationItem(id, description, from, created, sort, n.Read, doc);
    }
}
