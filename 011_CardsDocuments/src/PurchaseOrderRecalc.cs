namespace Cards.Documents;

public static class PurchaseOrderRecalc
{
    /// <summary>
    /// Recompute weight and square-feet from the current catalog size, then recalc the PO totals
    /// across all lines.
    /// </summary>
    /// <param name="po">Owning purchase order.</param>
    /// <param name="item">The poitem that was just committed.</param>
    /// <param name="catalogSize">Canonical <see cref="msize"/> from the repository; may be <c>null</c>.</param>
    /// <param name="lines">All poitem lines on the PO.</param>
    public static void AfterItemCommit(
        purchaseorder po,
        poitem item,
        msize? catalogSize,
        IEnumerable<poitem> lines)
    {
        ((IMaterial)item).UpdateWeightSfCost(catalogSize);
        // The item's weight and cost are updated before totals are recalculated. `lines` should
        // include `item`, or its new cost is left out of the totals.
        po.ReCalc(lines);
    }
}
