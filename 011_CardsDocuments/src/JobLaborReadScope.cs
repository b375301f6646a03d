using System.Collections.Generic;
using System.Linq;

namespace Cards.Documents;

/// <summary>
/// Limits <see cref="JobLabor"/> rows to those tied to a job for users who may not view
/// Labor, TimeCards or JobLabor documents.
/// </summary>
public static class JobLaborReadScope
{
    /// <summary>
    /// True when the user can view none of Labor, TimeCards or JobLabor.
    /// </summary>
    public static bool LimitedToJobRows(user u)
    {
        return !CardsAuthorization.IsViewAuthorized(u, "Labor",
            "TimeCards", "JobLabor");
    }

    public static List<JobLabor> Apply(user u, IEnumerable<JobLabor> rows)
    {
        if (!LimitedToJobRows(u))
        {
            return rows.ToList();
        }

        // Limited users see only rows with a non-blank Job; rows with a null, empty or whitespace
        // Job are dropped.
        return rows
            .Where(row => !string.IsNullOrWhiteSpace(row.Job))
            .ToList();
    }
}
