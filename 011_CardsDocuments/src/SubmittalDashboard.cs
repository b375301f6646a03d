using System;

namespace Cards.Documents;

/// <summary>
/// Derived dashboard text and ages for submittals.
/// </summary>
public static class SubmittalDashboard
{
  public static string BallInCourtDisplay( this jobSubmittal s )
  {
    // A stored label overrides the one derived from status; blank text counts as none.
    if ( string.IsNullOrWhiteSpace( s.ballInCourt ) )
      return s.status.BallInCourt( s.isInternalOnly );
    // Trimmed so padding in stored text does not show.
    return s.ballInCourt.Trim();
  }

  /// <summary>Who we are waiting on right now, a short label.</summary>
  public static string BallInCourt( this SubmittalStatus status, bool internalOnly = false ) => status switch
  {
    SubmittalStatus.Sent or SubmittalStatus.WaitingApproval => internalOnly ? "Us" : "Reviewer",
    SubmittalStatus.Received or SubmittalStatus.Void        => "No one",
    SubmittalStatus.OnHold                                  => "On hold",
    _ => "Us",
  };

  /// <summary>What has to happen next to move this submittal forward.</summary>
  public static string NextAction( this SubmittalStatus status ) => status switch
  {
    SubmittalStatus.Created           => "Prepare and send",
    SubmittalStatus.Working           => "Finish and send",
    SubmittalStatus.Sent              => "Follow up with the reviewer",
    SubmittalStatus.WaitingApproval   => "Follow up for approval",
    SubmittalStatus.Received          => "File the response",
    SubmittalStatus.ReviseAndResubmit => "Revise and resubmit",
    SubmittalStatus.NotSent           => "Decide whether to send",
    SubmittalStatus.OnHold            => "Wait until it is released",
    SubmittalStatus.Void              => "None, voided",
    _ => string.Empty,
  };

  /// <summary>Days the submittal has been out for review, null when it is not out, has no date yet, or has been received.</summary>
  public static int? DaysOut( this jobSubmittal s, DateTime today )
  {
    // Only Sent and WaitingApproval count as out.
    if ( s.status != SubmittalStatus.Sent && s.status != SubmittalStatus.WaitingApproval )
      return null;

    // Counted from date, not dateSentToReviewer; any received date stops the count.
    if ( s.date is not { } sent || s.dateReceived is not null )
      return null;

    // Whole calendar days with times dropped; a date after today gives 0, e.g. sent the 3rd, today
    // the 5th gives 2.
    return Math.Max( 0, ( today.Date - sent.Date ).Days );
  }

  /// <summary>A glue-reference field's display text.</summary>
  public static string GlueText( this jobSubmittal s )
    => DocumentGlueEX.SubmittalGlueNumber( s );
}
