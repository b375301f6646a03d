/*
 * Adds material-facing members to part. Type, size, grade and length read from the attached def
 * and write through it. Each setter raises its own change notification even when there is no def
 * and nothing is written. Changing length also refreshes weight and square feet.
 * UpdateWeightSFCost notifies the part's derived totals and then the owning assembly, which
 * partEX.assembly looks up.
 */
using Calteto.Documents;
using Calteto.Repository;
using System.Text.Json.Serialization;
using System;
using Cards.Documents.Tools;

namespace Cards.Documents;

public partial class part : TDocument,
              IAssemblyPart
{

#nullable disable
    /// <summary>
    /// Raised by RaiseMarkHasChanged after OnMarkChanged has rebuilt the def for a new mark.
    /// </summary>
    public event Action<part> MarkHasChanged;      
#nullable restore

    #region Part Properties
    [JsonIgnore]
    public string type
    {
        get => def?.type ?? string.Empty;
        set
        {
            def?.SetType(value);
            RaisePropertyChanged();
        }
    }

    [JsonIgnore]
    public string size
    {
        get => def?.size ?? string.Empty;
        set
        {
            def?.SetSize(value);
            RaisePropertyChanged();
        }
    }

    [JsonIgnore]
    public string grade
    {
        get => def?.grade ?? string.Empty;
        set
        {
            def?.SetGrade(value);
            RaisePropertyChanged();
        }
    }

    [JsonIgnore]
    public int length
    {
        get => def?.length ?? 0;
        set
        {
            def?.SetLength(value);
            RaisePropertyChanged();
            // Length feeds both weight and square feet, so both must be renotified.
            RaiseWeightSquareFeetChanged();
        }
    }

    #endregion

    #region ImpLicit Props



    [JsonIgnore]
    public bool NeedsCalculating { get; set; }

    public void UpdateWeightSFCost(ILocator loc)
    {
        RaisePropertyChanged(nameof(weight));
        RaisePropertyChanged(nameof(squarefeet));
        // The assembly may not be found. In that case only the part's own properties are notified.
        var asem = partEX.assembly(this, loc);
        asem?.RaisePropertiesChanged(nameof(weight));
    }

    internal void ChangeQuan(decimal multiplier)
    {
        var quan = this.quan;
        // The cast truncates toward zero: a multiplier of 1.5 on quan 3 gives 4.5, which is stored
        // as 4. The write goes through the plain quan setter, not SetQuan, so QuanChanged does not
        // run here.
        var newquan = (int)(multiplier * quan);
        this.quan = newquan;
    }

    internal void InternalRaisePropertyChanged(string property)
    {
        RaisePropertyChanged(property);
    }

    #endregion
}



public class PartStatusHistory : History<PartStatus?>
{
}
