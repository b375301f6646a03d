/*
 * Declares an empty view model class with only a parameterless constructor.
 */
namespace DorriRio.Jobs;

public class JobCostingSummaryViewModel
{
    public JobCostingSummaryViewModel()
    {
    }
}
