using Calteto.Tools;

namespace Cards.Documents;

/// <summary>
/// The fixed list of requirement categories and their standard descriptions.
/// </summary>
public static class JobRequirementCatalog
{
  /// <summary>The common categories, with the standard description for each.</summary>
  public static readonly JobRequirementSeed[] Common =
  [
    new( JobRequirementType.Material,  "Material",  "Buy America, mill certs, melt/pour origin, or special material spec." ),
    new( JobRequirementType.Labor,     "Labor",      "Certified payroll or other labor compliance." ),
    new( JobRequirementType.Insurance, "Insurance",  "Limits, additional insured, OCIP, or deviation from PELSALOR standards." ),
    new( JobRequirementType.Deadline,  "Deadline",   "A date this requirement is due." ),
    new( JobRequirementType.Billing,   "Billing",    "Invoice or other billing requirement." ),
    new( JobRequirementType.Misc,      "Misc",       "A requirement that does not fit the other types." ),
    new( JobRequirementType.Other,     "Other",      "" ),
  ];

  /// <summary>The standard seed for a type, or one with just the type's name if it is not in <see cref="Common"/>.</summary>
  public static JobRequirementSeed SeedFor( JobRequirementType type )
    => Common.FirstOrDefault( s => s.Type == type, new JobRequirementSeed( type, type.Display(), "" ) );

  /// <summary>A new requirement on a job, with its standard description when none is given.</summary>
  public static jobRequirement Create( string jobId, string jobNumber, JobRequirementType type, string description = null, string notes = null )
  {
    // Falls back to a seed holding only the type's display name and empty description when the
    // type is not in Common, so the seed is never null.
    var seed = SeedFor( type );

    // A new requirement always starts Open and active, whatever the caller passes.
    return new jobRequirement
    {
      jobId           = jobId,
      jobNumber       = jobNumber,
      RequirementType = type,
      Description     = description.NotEmpty() ? description : seed.Description,
      Notes           = notes ?? seed.Notes,
      Status          = JobRequirementStatus.Open,
      IsActive        = true,
    };
  }

  /// <summary>The common requirements a job does not already have, by category.</summary>
  public static IReadOnlyList<jobRequirement> MissingCommon( string jobId, string jobNumber, IEnumerable<jobRequirement> existing )
  {
    // Only requirements on this job count, so a mixed list from several jobs does not hide
    // categories missing here.
    var have = existing.Where( r => r.jobId == jobId ).Select( r => r.RequirementType ).ToHashSet();

    // Missing is decided by category alone, so a job with any requirement of a type, even one with
    // a custom description, gets no second one of that type.
    return Common.Where( seed => !have.Contains( seed.Type ) )
                 .Select( seed => Create( jobId, jobNumber, seed.Type, seed.Description, seed.Notes ) )
                 .ToList();
  }

  /// <summary>Parses a requirement type by its enum name or its display name.</summary>
  public static bool TryParseType( string text, out JobRequirementType type )
  {
    // Enum.TryParse also accepts numeric text such as "42", so IsDefined rejects numbers that name
    // no member.
    if ( text.NotEmpty() && Enum.TryParse( text, ignoreCase: true, out type ) && Enum.IsDefined( type ) )
      return true;

    // Second pass matches the display name, which can differ from the enum name.
    foreach ( JobRequirementType candidate in Enum.GetValues<JobRequirementType>() )
      if ( string.Equals( candidate.ToString(), text, StringComparison.OrdinalIgnoreCase )
        || string.Equals( candidate.Display(), text, StringComparison.OrdinalIgnoreCase ) )
      {
        type = candidate;
        return true;
      }

    // On failure the out value is the enum's default, which callers must not treat as parsed.
    type = default;
    return false;
  }

  /// <summary>Parses a requirement status by its enum name or its display name.</summary>
  public static bool TryParseStatus( string text, out JobRequirementStatus status )
  {
    // Same two-pass parse as TryParseType: enum name or defined number first, then display name.
    if ( text.NotEmpty() && Enum.TryParse( text, ignoreCase: true, out status ) && Enum.IsDefined( status ) )
      return true;

    foreach ( JobRequirementStatus candidate in Enum.GetValues<JobRequirementStatus>() )
      if ( string.Equals( candidate.ToString(), text, StringComparison.OrdinalIgnoreCase )
        || string.Equals( candidate.Display(), text, StringComparison.OrdinalIgnoreCase ) )
      {
        status = candidate;
        return true;
      }

    // On failure the out value is the enum's default, which callers must not treat as parsed.
    status = default;
    return false;
  }
}
