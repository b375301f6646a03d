/*
 * Defines one line of a shipper. It can be built from a takeoff part, and its heat number is
 * stored with change tracking.
 */
using System.ComponentModel.DataAnnotations;
using Calteto.Documents;

namespace Cards.Documents;

[SyncGroup("Shipping", nameof(number), true)]
public partial class shipperitem : orderitem,
                        IShipperItem
    
{
    
#nullable disable
    #region Supplemental Props

    public override string DisplayDescription
        => $"Shipper {number} {DispayMark}";


    #endregion
#nullable restore
    public shipperitem() { }
    /// <summary>
    /// Hands the part to the base order item constructor.
    /// </summary>
    public shipperitem(part p) : base(p) { }

    #region Implicit Props

    string _heatnumber;

    public string heatnumber
    {
        get => _heatnumber;
        set => Set(ref _heatnumber, value);
    }

    #endregion
}
