/*
 * Node of a calculation breakdown tree; its typed Children are also exposed through the untyped
 * IHaveChildren interface.
 */
namespace Cards.Documents;

public class BreakdownCalculation : IHaveChildren
{
    public int? Quantity { get; set; }
    public string Description { get; set; }
    public bool IsActive { get; set; }
    public BidCalculation Calculation { get; set; }
    public string Notes { get; set; }
    public string Scope { get; set; }
    public IEnumerable<BreakdownCalculation> Children { get; set; }

    System.Collections.IEnumerable IHaveChildren.Children
    {
        get => Children;
        set
        {
            // A value that is not a sequence of BreakdownCalculation is ignored, leaving Children
            // unchanged.
            if (value is IEnumerable<BreakdownCalculation> e)
            {
                Children = e;
            }
        }
    }
}
