/*
 * Queries, through the locator, the requirement documents whose jobId equals the job's Id.
 */
using Calteto.Repository;

namespace Cards.Documents;
public static class JobRequirementEX
{
    public static DocumentSet<jobRequirement> Requirements( this IJob job, ILocator loc )
      => loc.CacheQuery<jobRequirement>( n => n.jobId == job.Id );

}
