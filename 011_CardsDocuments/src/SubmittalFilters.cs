namespace Cards.Documents;

/// <summary>
/// Dashboard filtering for submittals, with <see cref="SubmittalFilter.Active"/> split into
/// <see cref="SubmittalFilter.InReview"/>/<see cref="SubmittalFilter.NeedsRev"/>/<see cref="SubmittalFilter.AtReviewer"/>/
/// <see cref="SubmittalFilter.OnHold"/>. The split is a client dashboard filter only, not server rules.
/// </summary>
public enum SubmittalFilter
{
  Active,
  InReview,
  NeedsRev,
  AtReviewer,
  OnHold,
  Approved,
  Void,
  All,
}

/// <summary>
/// Labels, bucket rules and URL parsing for the submittal dashboard filters.
/// </summary>
public static class SubmittalFilters
{
  /// <summary>
  /// Only the four split filters get spaced labels; all others show their enum name.
  /// </summary>
  public static string Label( SubmittalFilter f ) => f switch
  {
    SubmittalFilter.InReview    => "In Review",
    SubmittalFilter.NeedsRev    => "Needs Rev",
    SubmittalFilter.AtReviewer  => "At Reviewer",
    SubmittalFilter.OnHold      => "On Hold",
    _ => f.ToString(),
  };

  /// <summary>
  /// Which filter bucket a submittal falls under. Void and OnHold are checked first, then
  /// Approved, so the buckets stay disjoint even if status/reviewResponse drift apart; a
  /// submittal on hold doesn't land in NeedsRev/Approved just because a prior response is
  /// still recorded.
  /// </summary>
  public static SubmittalFilter Category( jobSubmittal s )
  {
    if ( s.status == SubmittalStatus.Void )
      return SubmittalFilter.Void;

    if ( s.status == SubmittalStatus.OnHold )
      return SubmittalFilter.OnHold;

    // Approved wins over a ReviseAndResubmit status, so an approved response is never counted as
    // needing revision.
    if ( s.reviewResponse == ReviewResponse.Approved || s.reviewResponse == ReviewResponse.ApprovedAsNoted )
      return SubmittalFilter.Approved;

    if ( s.status == SubmittalStatus.ReviseAndResubmit
      || s.reviewResponse == ReviewResponse.ReviseAndResubmit
      || s.reviewResponse == ReviewResponse.Rejected )
      return SubmittalFilter.NeedsRev;

    // An internal-only submittal never counts as at the reviewer, even when Sent.
    if ( ( s.status == SubmittalStatus.Sent || s.status == SubmittalStatus.WaitingApproval ) && !s.isInternalOnly )
      return SubmittalFilter.AtReviewer;

    // Created, Working, an internal submittal, or Sent/WaitingApproval for an internal one (nothing leaves the building) = In Review
    return SubmittalFilter.InReview;
  }

  /// <summary>
  /// The InReview filter also takes AtReviewer items, so it is wider than the InReview bucket;
  /// Active is every bucket except Approved and Void.
  /// </summary>
  public static bool Matches( jobSubmittal s, SubmittalFilter filter ) => filter switch
  {
    SubmittalFilter.All      => true,
    SubmittalFilter.Active   => Category( s ) is not SubmittalFilter.Approved and not SubmittalFilter.Void,
    SubmittalFilter.InReview => Category( s ) is SubmittalFilter.InReview or SubmittalFilter.AtReviewer,
    // the remaining filters match the category of the same name
    _ => Category( s ) == filter,
  };

  /// <summary>Spaces stripped before parsing, so ?status=InReview, ?status=NeedsRev and ?status=AtReviewer all work without URL-encoding a space.</summary>
  public static bool TryParse( string text, out SubmittalFilter filter )
  {
    // Assigned only because out must be set; TryParse overwrites it, so on failure it is the enum
    // default.
    filter = SubmittalFilter.Active;
    // Numeric text is accepted by TryParse, and IsDefined rejects numbers outside the enum.
    return Enum.TryParse( ( text ?? string.Empty ).Replace( " ", "" ), ignoreCase: true, out filter )
      && Enum.IsDefined( filter );
  }
}
