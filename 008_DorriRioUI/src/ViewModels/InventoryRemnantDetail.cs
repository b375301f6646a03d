/*
 * Holds one inventory record together with an optional second record and lists of related
 * inventory and material test reports, all set once by the constructor and exposed through
 * get-only properties.
 */
using Cards.Documents;

namespace Dorririo.UI.ViewModels;

public sealed class InventoryRemnantDetail
{
    public InventoryRemnantDetail(inventory item, inventory? cutFrom,
        IReadOnlyList<inventory> remnants, IReadOnlyList<inventory> family,
        IReadOnlyList<materialTestReport> reports)
    {
        Item = item;
        CutFrom = cutFrom;
        Remnants = remnants;
        Family = family;
        Reports = reports;
    }

    public inventory Item { get; }
    /// <summary>
    /// May be null; the constructor stores every argument as given, without null checks.
    /// </summary>
    public inventory? CutFrom { get; }
    public IReadOnlyList<inventory> Remnants { get; }
    public IReadOnlyList<inventory> Family { get; }
    public IReadOnlyList<materialTestReport> Reports { get; }
}
