/*
 * Extension methods that keep a material or part line's description, validation state, weight,
 * square feet and cost consistent. Validation normalizes the size text, resolves the size through
 * the type/size cache and then recalculates weight and cost. Recalculation takes one of two paths.
 * It keeps the stored per-unit values and rescales for quantity changes when no catalog size is
 * given but type and size are filled in, or when a part has a manual weight. Otherwise it
 * recomputes from the catalog size with CalcCost forced on. Both paths end with the line total,
 * which is skipped while a manual subtotal is set.
 */
using System;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

public static partial class materialEX
{
    /// <summary>
    /// Does nothing while deserializing; otherwise stores the IsAncillary() result and, when it is
    /// true, switches costing to EA.
    /// </summary>
    public static void SetIsAncillary(this IMaterial mat)
    {
        if (mat.IsDeserializing) return;
        // The assignment stores the result before it is tested, so a false result also clears the
        // flag.
        if (mat.IsAncillary = mat.IsAncillary())
        {
            mat.costdesig = costdesig.EA;
            mat.IsAncillary = true;
        }
    }

    /// <summary>
    /// Used by ReplaceStarsSpacesAndTrim: Star becomes x and DoubleSpace runs collapse to
    /// SingleSpace.
    /// </summary>
    public const string DoubleSpace = "  ", SingleSpace = " ", Star = "*", x = "x";

    /// <summary>
    /// Joins type, size and grade with single spaces, adds " X " and the formatted length when the
    /// length is positive, and puts notes on their own line. A separator is written only after an
    /// earlier part, so type "Pipe", size "2" and a blank grade give "Pipe 2".
    /// </summary>
    public static string Description(this IMaterial mat)
    {
        var b = new System.Text.StringBuilder();
        var type=mat.type;
        
        var size = mat.size;
        var grade = mat.grade;
        int length = mat.length;

        var anyItemAdded = false;

        if (!string.IsNullOrWhiteSpace(type))
        {
            b.Append(type);
            anyItemAdded = true;
        }

        if (!string.IsNullOrWhiteSpace(size))
        {
            if (anyItemAdded)
                b.Append(SingleSpace);
            b.Append(size);
            anyItemAdded = true;
        }


        if (!string.IsNullOrWhiteSpace(grade))
        {
            if (anyItemAdded)
                b.Append(SingleSpace);
            b.Append(grade);
            anyItemAdded = true;
        }

        // Zero or negative length is treated as no length.
        if (length > 0)
        {
            if (anyItemAdded)
                b.Append(" X ");
            b.Append($"{Calteto.Tools.Length.New(length)}");
            anyItemAdded = true;
        }

        // Notes appear only for materials that also implement INotes.
        if (mat is INotes n && !string.IsNullOrWhiteSpace(n.notes))
        {
            if (anyItemAdded) b.AppendLine();
            b.Append(n.notes);
        }
        return b.ToString();
    }

  /// <summary>
  /// Resolves the type/size cache from the current locator scope, then awaits size validation
  /// before the weight and cost update.
  /// </summary>
  public static async Task UpdateFullCalculation(this IMaterial mat,ILocator loc)
  {
      var cache = loc.Current.Resolve<Cards.Services.IMTypeMSizeCache>();
      await mat.ValidateSize(cache);
      await mat.UpdateWeightSFCostAsync( loc);
  }

  /// <summary>
  /// Skipped during deserialization. A blank type clears the type and size links and their errors,
  /// normalizes the text and marks the line validated. With both type and size filled in, it
  /// validates and recalculates. With a type but no size, nothing changes and NeedsValidation keeps
  /// its value.
  /// </summary>
  public static async Task IMaterialConditionalValidation(this IMaterial mat,ILocator loc)
  {
      if (mat.IsDeserializing) return;
      if(mat.type.IsEmpty())
      {
          mat.msizeId = null;
          mat.mtypeId = null;
          mat.ClearTypeErrors();
          mat.ReplaceStarsSpacesAndTrim();
          mat.NeedsValidation = false;
          return;
      }
      if (mat.type.NotEmpty() && mat.size.NotEmpty())
      {
          var cache = loc.Current.Resolve<Cards.Services.IMTypeMSizeCache>();
          await mat.ValidateSize(cache);
          await mat.UpdateWeightSFCostAsync( loc);
          mat.NeedsValidation = false;
      }
  }

   /// <summary>
   /// Example: " 4 * 4   *1/4 " becomes " 4 x 4   x1/4 ", then " 4 x 4 x1/4 ", and trims to "4 x 4
   /// x1/4".
   /// </summary>
   public static void ReplaceStarsSpacesAndTrim(this IMaterial mat)
   {
       if (!string.IsNullOrWhiteSpace(mat.size))
       {
           var newval = mat.size.Replace(Star, x);
           // One Replace pass is not enough: four spaces become two, which needs another pass.
           while (newval.Contains(DoubleSpace))
               newval = newval.Replace(DoubleSpace, SingleSpace);
           mat.size = newval.Trim();
       }

       mat.type= mat.type.TrimNull();
   }

   /// <summary>
   /// Material overload: recomputes from the catalog with -1 as the old quantity, so no quantity
   /// scaling happens on that path.
   /// </summary>
   public static void UpdateWeightSfCost(this IMaterial mat, msize a)
   {
       if (KeepStoredMaterialCost(mat, a))
       {
           mat.ApplyStoredMaterialCost();
           return;
       }

       mat.ApplyCatalogCost(a, -1);
   }

   /// <summary>
   /// After the material itself, a part definition updates each of its parts; the parts collection
   /// is disposed when the loop ends.
   /// </summary>
   public static void UpdateWeightSfCost(this IMaterial mat, msize a, ILocator loc)
   {
       mat.UpdateWeightSfCost(a);
       if ((mat is IPartDef p))
       {
           using var parts = p.Parts(loc);
           foreach (var f in parts)
               f.UpdateWeightSFCost(loc);
       }
   }

    /// <summary>
    /// Part overload: a null size with a manual weight also keeps the stored values. previousQuan
    /// is the quantity before the change and drives the scaling; -1 or any non-positive value skips
    /// it.
    /// </summary>
    public static void UpdateWeightSfCost(
        this IBasePart mat,
        msize? a,
        int previousQuan=-1)
    {
        if (KeepStoredMaterialCost(mat, a) ||
            (a == null && mat.manualWeight))
        {
            mat.ApplyStoredPartCost(previousQuan);
            return;
        }

        mat.ApplyCatalogCost(a, previousQuan);
    }

    /// <summary>
    /// Falls back to the material logic unless there is a manual weight with a positive weightPer.
    /// Otherwise square feet scale by the quantity ratio and weight becomes quan × weightPer. For
    /// example, quan 10 from 5 turns 20 sf into 40, and weightPer 3 gives weight 30.
    /// </summary>
    private static void ApplyStoredPartCost(this IBasePart mat, int oldQuan)
    {
        if (!mat.manualWeight || mat.weightPer <= 0m)
        {
            mat.ApplyStoredMaterialCost(oldQuan);
            return;
        }

        if (oldQuan > 0 && mat.quan != oldQuan)
        {
            decimal sf;
            if (mat.squarefeet is { } oldSf &&
                (sf = oldSf) > 0m)
                mat.squarefeet = sf * ((decimal)mat.quan / oldQuan);
        }

        mat.weight = mat.quan * mat.weightPer;
        mat.ApplyLineTotal();
    }

    /// <summary>
    /// Snapshots weight and square feet to detect a change of pricing basis. It forces CalcCost on
    /// for the recalculation and restores the earlier value in finally, even if a step throws.
    /// </summary>
    private static void ApplyCatalogCost(
        this IMaterial mat,
        msize a,
        int previousQuan)
    {
        var weightBefore = mat.weight;
        var squareFeetBefore = mat.squarefeet;
        var calcCostBefore = mat.CalcCost;
        mat.CalcCost = true;
        try
        {
            mat.UpdateWeightSf(a);
            // Only a manual weight with no per-unit weight is scaled here, by the quantity ratio.
            mat.ScaleManualWeightForQuanChange(previousQuan);
            // Must run before ApplyLineTotal, so that a cleared manual subtotal lets the total be
            // recomputed.
            mat.ReleaseManualSubtotalIfBasisChanged(weightBefore, squareFeetBefore);
            mat.ApplyLineTotal();
        }
        finally
        {
            mat.CalcCost = calcCostBefore;
        }
    }

    /// <summary>
    /// For SF, LB and CWT, any change in weight or square feet since the snapshot turns the manual
    /// subtotal off; other designations leave it set.
    /// </summary>
    private static void ReleaseManualSubtotalIfBasisChanged(
        this IMaterial mat,
        decimal weightBefore,
        decimal? squareFeetBefore)
    {
        switch (mat.costdesig)
        {
            case costdesig.SF or costdesig.LB or costdesig.CWT:
                if (mat.weight != weightBefore
                     || mat.squarefeet != squareFeetBefore)
                    if (mat is IManualSubtotal s)
                        s.manualSubtotal = false;
                break;
        }
    }

    private static void ApplyLineTotal(this IMaterial mat)
    {
        if (mat is IManualSubtotal { manualSubtotal: true })
            return;

        mat.CalculateTotalCost();
    }

    /// <summary>
    /// True only when no catalog size is given but the material still has both type and size text.
    /// </summary>
    private static bool KeepStoredMaterialCost(IMaterial mat, msize? catalogSize)
    {
        if (catalogSize != null)
            return false;

        return mat.type.NotEmpty() && mat.size.NotEmpty();
    }

    /// <summary>
    /// With weightPer set, weight becomes quan × weightPer and square feet follow the weight ratio.
    /// For example, weight 50 at 10 sf becoming 100 gives 20 sf. Without weightPer, weight and
    /// square feet scale by the quantity ratio. A manual weight is scaled only when weightPer is
    /// not positive.
    /// </summary>
    private static void ApplyStoredMaterialCost(this IMaterial mat, int oldQuan=-1)
    {
        if (!mat.manualWeight)
        {
            if (mat.weightPer > 0m)
            {
                decimal newWeight = mat.quan * mat.weightPer;
                // Square feet are scaled before the weight is overwritten, because the ratio uses
                // the old weight.
                if (mat.weight > 0m && mat.squarefeet is { } sf && sf > 0m)
                {
                    if (newWeight != mat.weight)
                        mat.squarefeet = sf * (newWeight / mat.weight);
                }

                mat.weight = newWeight;
            }
            else
            {
                mat.ScaleStoredWeightForQuanChange(oldQuan);
            }
        }
        else
        {
            mat.ScaleManualWeightForQuanChange(oldQuan);
        }

        ApplyLineTotal(mat);
    }

    private static void ScaleManualWeightForQuanChange(this IMaterial mat, int oldQuan)
    {
        if (mat.manualWeight && mat.weightPer <= 0m)
            mat.ScaleStoredWeightForQuanChange(oldQuan);
    }

    /// <summary>
    /// Skips a non-positive or unchanged old quantity. For example, going from 4 to 6 gives factor
    /// 1.5, turning 8 sf into 12 and weight 100 into 150. Values that are zero or negative stay as
    /// they are.
    /// </summary>
    private static void ScaleStoredWeightForQuanChange(this IMaterial mat, int oldQuan)
    {
        if (oldQuan <= 0 || mat.quan == oldQuan)
            return;

        decimal factor = (decimal)mat.quan / oldQuan;
        if (mat.squarefeet is { } sf && sf > 0m)
            mat.squarefeet = sf * factor;
        if (mat.weight > 0m)
            mat.weight *= factor;
    }

    public static void ClearTypeErrors(this IMaterial mat)
    {
        mat.ClearError("type");
        mat.ClearError("size");
        mat.ClearError("grade");
    }

    /// <summary>
    /// Part version: when ancillary, it zeroes both minimums, sets the labor flags from whether
    /// type starts with "Field Labor" or "Shop Labor", and sets EA costing; otherwise both labor
    /// flags are cleared. Notifications for the two read-only properties are raised on every call
    /// that gets past the deserialization check.
    /// </summary>
    public static void SetIsAncillary(this basePart mat)
    {
        if (mat.IsDeserializing) return;
        if (mat.IsAncillary = mat.IsAncillary())
        {
            mat.minPer = 0m;
            mat.fieldMinPer = 0m;
            mat.IsFieldLabor = mat.type.IndexOf("Field Labor") == 0;
            mat.IsShopLabor = mat.type.IndexOf("Shop Labor") == 0;
            mat.costdesig = costdesig.EA;
            mat.IsAncillary = true;
        }
        else
        {
            mat.IsFieldLabor = false;
            mat.IsShopLabor = false;
        }

        mat.RaisePropertiesChanged(new[] { "FieldLaborReadOnly", "ShopLaborReadOnly" });
    }
}
