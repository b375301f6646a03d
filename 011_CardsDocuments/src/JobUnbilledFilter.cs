using System.Linq.Expressions;

namespace Cards.Documents;

/// <summary>
/// The unbilled rule shared by the server query (JobQueryBuilderEX) and the local filter
/// (JobQueryParametersEX): the adjusted contract, contract less discount, exceeds what was billed.
/// </summary>
public static class JobUnbilledFilter
{
    public static readonly Expression<Func<job, bool>> Predicate =
        j => j.ContractAmount - j.Discount - j.TotalAmountBilled > 0;

    static readonly Func<job, bool> _isUnbilled = Predicate.Compile();

    public static bool IsUnbilled(job j) => _isUnbilled(j);
}
