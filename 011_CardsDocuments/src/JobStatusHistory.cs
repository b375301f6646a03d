/*
 * Specializes the generic history type for nullable job status values, adding no members.
 */
namespace Cards.Documents;
public class JobStatusHistory : History<JobStatus?> 
{
}
