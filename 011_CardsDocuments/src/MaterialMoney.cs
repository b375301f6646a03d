using Calteto.Tools;

namespace Cards.Documents;

/// <summary>
/// Displayed monetary fields are whole pennies; sub-penny fractions stay in <see cref="poitem.costper"/>.
/// </summary>
public static class MaterialMoney
{
    /// <summary>
    /// Seven matches the seven decimal places in CostPerFormat.
    /// </summary>
    public const int CostPerDecimals = 7;
    public const string CostPerFormat = "0.0######";

    /// <summary>
    /// For example, 12.3456 becomes 12.35.
    /// </summary>
    public static decimal DisplayedAmount(decimal amount)
    {
        return amount.RoundTo(2);
    }
}
