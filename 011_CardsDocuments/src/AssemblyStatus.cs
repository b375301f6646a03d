/*
 * Assembly stages from NEW through cutting, fabrication, finishing and shipping, plus HOLD, each
 * with its display text in Description.
 */
using System.ComponentModel;

namespace Cards.Documents;
/// <summary>
/// Every value is a distinct single bit from 0x001 to 0x800, so a status can be tested with a
/// bitwise AND.
/// </summary>
public enum AssemblyStatus {      
    [Description("Cut")]
    CUT = 0x001,
    [Description("Layout")]
    LAYOUT = 0x002,
    [Description("Welding")]
    WELDING = 0x004,
    [Description("Ready to Paint")]
    READY_FOR_PAINT = 0x008,
    [Description("Ready to Galvanize")]
    READY_FOR_GALV = 0x010,
    [Description("At Galvanizer")]
    AT_GALV = 0x020,
    [Description("Painted")]
    PAINTED = 0x040,
    [Description("Galvanized")]
    GALV = 0x080,
    [Description("Ready to Ship")]
    READY_TO_SHIP = 0x100,
    [Description("Shipped")]
    SHIPPED = 0x200,
    [Description("Hold")]
    HOLD = 0x400,
    [Description("New")]
    NEW = 0x800
}
