using Cards.Documents;

namespace Dorririo.UI.Components.BidComponents;

// Editable model for the MaterialPriceSummary block: a material TYPE / SIZE / GRADE
// combination, with a material $/cost-designation and a galvanize $/cost-designation.
// Editing it rewrites those fields on every bid part that carries that combination —
// writing straight through to the part DTOs (this is an editable bid worksheet, not a
// read-only summary). Person-facing "Type" ⇄ wire `material.type`; "Per" ⇄ `costdesig`.
public sealed class BidMaterialPriceRow {
    /// <summary>
    /// The parts are mutated in place, so every other holder of the same bidPart objects sees the
    /// new values.
    /// </summary>
    public List<bidPart> Parts { get; init; } = new();  // wire in-memory objects to write back into
    public string Type { get; set; } = "";               // material.type            — display "Type"
    public string Size { get; set; } = "";               // material.size
    public string Grade { get; set; } = "";              // material.grade
    public costdesig Per { get; set; }                   // material.costdesig       — display "Per"
    public decimal Price { get; set; }                   // material.costper          — the material $/cost-designation
    /// <summary>
    /// Written through the basePart cast, while the other fields are written through the material
    /// cast.
    /// </summary>
    public decimal Galvanize { get; set; }               // basePart.galvanize        — the galvanize $/cost-designation

    /// <summary>
    /// Overwrites every field in the row on each part, not just the edited ones. An empty Parts
    /// list does nothing.
    /// </summary>
    public void WriteBack() {
        foreach (var bp in Parts) {
            bp.type = Type;
            bp.size = Size;
            bp.grade = Grade;
            bp.costdesig = Per;
            bp.costper = Price;
            bp.galvanize = Galvanize;
        }
    }
}
