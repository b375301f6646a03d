using System;
using Calteto.Repository;

namespace Cards.Documents;

/// <summary>
/// Some changes of Unit or Quantity need to trigger a cost recalc.
/// </summary>
public partial class CostChanger
{
    IMaterial _mat;
    protected Action DoDesigChanged;
    bool _calccost;

    /// <summary>
    /// Changes made while deserializing or mapping are ignored, so loading stored values neither
    /// clears a manual subtotal nor triggers a recalc.
    /// </summary>
    private bool NotActive => _mat.IsDeserializing || _mat.IsMapping;

    public CostChanger(IMaterial mat)
    {
        _mat = mat;
    }

    public void QuantityChanged()
    {
        if (NotActive)
            return;

        // Disable the manual pricing so the cost is calculated again
        ReleaseManualSubtotal();

        CostPerChanged();
    }

    // Qty, type, or unitcost changed - remove manual subtotal
    public void ReleaseManualSubtotal()
    {
        // Materials without IManualSubtotal are left unchanged.
        if (_mat is IManualSubtotal ms)
            ms.manualSubtotal = false;
    }
}
