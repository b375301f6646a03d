using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Calteto.Repository;

namespace Cards.Documents;

/// <summary>
/// One row of the per-user notification feed.
/// </summary>
[CardsAuthMatchUser("NotifyUserId")]
[SyncGroup("Notifications", "UserId", true)]
public class CardsNotification : TDocument
{
  UserLink notify;
  string notifyUserId = string.Empty;
  bool read;
  UserLink createdBy;
  string description;
  string documentId;

  /// <summary>Id of the recipient, kept in step with <see cref="Notify" />; the ownership key.</summary>
  public string NotifyUserId
  {
    get => notifyUserId;
    // The setter is private and only Notify writes it, so the id cannot be set apart from the
    // recipient through this class.
    private set => this.Set(ref notifyUserId, value, nameof(NotifyUserId));
  }

  /// <summary>The recipient.</summary>
  public UserLink Notify
  {
    get => notify;
    set
    {
      this.Set(ref notify, value, nameof(Notify));
      // A null recipient stores an empty string; IsOwnedBy rejects empty user ids, so such a row
      // belongs to nobody.
      NotifyUserId = value?.Id ?? string.Empty;
    }
  }

  /// <summary>Id of the recipient.</summary>
  public string UserId => Notify?.Id;

  public bool Read
  {
    get => read;
    set => this.Set(ref read, value, nameof(Read));
  }

  /// <summary>The user whose change produced the notice.</summary>
  public UserLink CreatedBy
  {
    get => createdBy;
    set => this.Set(ref createdBy, value, nameof(CreatedBy));
  }

  public string Description
  {
    get => description;
    set => this.Set(ref description, value, nameof(Description));
  }

  public string DocumentId
  {
    get => documentId;
    set => this.Set(ref documentId, value, nameof(DocumentId));
  }
}

/// <summary>
/// A request to set the read flag of the listed notifications.
/// </summary>
public sealed class NotificationReadRequest
{
   public bool Read { get; set; }

   /// <summary>
   /// Defaults to an empty list, so a request without ids does not start as null.
   /// </summary>
   public List<string> Ids { get; set; } = new();
}

/// <summary>
/// A failed read-flag write: the error, the rows saved before it, and the ids that failed.
/// </summary>
public sealed class NotificationReadFailure
{
   public string Error { get; set; }
   public List<CardsNotification> Saved { get; set; } = new();
   public List<string> FailedIds { get; set; } = new();
}

/// <summary>
/// A notification to raise for an observed document change.
/// </summary>
public sealed record DocumentNotificationIntent(
   DocumentNotificationTrigger Trigger, UserLink Recipient, string DocumentId, string Description);
