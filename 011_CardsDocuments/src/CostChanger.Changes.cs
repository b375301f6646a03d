namespace Cards.Documents;

public partial class CostChanger
{
    // The unit cost changed: the manual subtotal goes and the total is recalculated from it.
    public void CostPerChanged()
    {
        if (NotActive)
            return;
        ReleaseManualSubtotal();
        _mat.CalculateTotalCost();
    }

    // The cost unit changed: as for a new unit cost, after the owner's own handling.
    public void CostDesigChanged()
    {
        if (NotActive)
            return;
        DoDesigChanged?.Invoke();
        CostPerChanged();
    }

    // A total typed in by hand becomes a manual subtotal, and the unit cost is solved from it.
    public void TotalCostChanged()
    {
        if (NotActive)
            return;
        if (_mat is IManualSubtotal ms)
            ms.manualSubtotal = true;
        _mat.CalculateCostPer();
    }
}
