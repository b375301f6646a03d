/*
 * Limits the calculator to one job: when the processed item has a non-empty jobId, only
 * calculations with that jobId are indexed.
 */
using Cards.Services;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents
{
   public sealed class SOVCalculator(IStoreItems rep, IMTypeMSizeCache cache) : MaterialPartCalculator(rep, cache)
   {
      protected override string? ResolveScopeId(ICalculation? item)
         => item is IJobId jobItem && jobItem.jobId.NotEmpty() ? jobItem.jobId : null; 
      /// <summary>
      /// Calculations without a job id are left out of a scoped run.
      /// </summary>
      protected override bool IncludeCalculation(ICalculation calc, string? scopeId)
         => calc is IJobId jobItem && jobItem.jobId == scopeId;
   }
}
