/*
 * Recalculates a part's weight from the size catalog and decides whether a manually entered weight
 * still holds. RecalculateAsync takes an input key before ValidateSize runs and looks up the
 * catalog entry. ReleaseIfInputsChanged then compares the key stored on the part with the current
 * inputs, and only after that does materialEX.UpdateWeightSfCost run.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cards.Services;
using Calteto.Repository;
using Calteto.Tools;
using static Calteto.Tools.ExtensionFunctions;

namespace Cards.Documents;

public static class BidPartWeight
{
    public static async Task<msize> RecalculateAsync(IBasePart part, IMTypeMSizeCache cache, int previousQuan = -1)
    {
        // Taken before ValidateSize so that a stored key matching the inputs as they were before
        // validation still counts as unchanged.
        var typed = InputKey(part);
        await part.ValidateSize(cache);
        msize catalog = null;
        if (part.type.NotEmpty() && part.size.NotEmpty())
            catalog = await part.FindMSizeAsync(cache);

        ReleaseIfInputsChanged(part, typed, catalog);
        materialEX.UpdateWeightSfCost(part, catalog, previousQuan);
        return catalog;
    }

    public static string InputKey(IBasePart part) =>
        $"{Normalize(part.type)}|{Normalize(part.size)}|{part.length}|{part.quanPer}";

    public static void MarkExplicit(IBasePart part)
    {
        if (part is IManualWeightBasis explicitPart)
            explicitPart.weightBasis = null;
    }

    internal static void ReleaseIfInputsChanged(IBasePart part, string typedKey, msize catalog)
    {
        if (part is not IManualWeightBasis weightPart) return;
        if (!part.manualWeight)
	    {
	        if (weightPart.weightBasis != null)
                weightPart.weightBasis = null;
	        return;
	    }

        var inputKey = InputKey(part);
        // Matching, or no stored key yet, keeps the manual weight and records the current key,
        // e.g. type "beam", size "w8*10", length 12, quanPer 2 gives "BEAM|W8X10|12|2".
        if (weightPart.weightBasis.IsEmpty() || weightPart.weightBasis == typedKey || weightPart.weightBasis == inputKey)
        {
            weightPart.weightBasis = inputKey;
            return;
        }
        // Inputs changed but no catalog entry was found, so the manual weight and its old key are
        // left as they are.
        if (catalog is null)
            return;

        part.manualWeight = false;
        part.weightPer = 0m;
        weightPart.weightBasis = null;
    }

    /// <summary>
    /// Removes all whitespace, turns '*' into 'x' and upper-cases, so " w8 * 10" becomes "W8X10".
    /// </summary>
    private static string Normalize(string value) =>
        value.IsEmpty()
            ? string.Empty
            : new string(value.Where(c => !char.IsWhiteSpace(c)).ToArray()).Replace('*', 'x').ToUpperInvariant();
}
