/*
 * Maps LaborRateType values to display labels, short codes and the matching HoursType. Unlisted
 * values fall back to the enum name for labels and to REG for hours.
 */
namespace Cards.Documents;

public static class LaborRateTypeEX
{
    public static string DisplayName(this LaborRateType type) => type switch
    {
        LaborRateType.Regular => "Regular Time",
        LaborRateType.Overtime => "Overtime",
        LaborRateType.DoubleTime => "Double Time",
        LaborRateType.Night => "Night Shift",
        _ => type.ToString()
    };

    public static string ShortName(this LaborRateType type) => type switch
    {
        LaborRateType.Regular => "REG",
        LaborRateType.Overtime => "OT",
        LaborRateType.DoubleTime => "DT",
        LaborRateType.Night => "NIGHT",
        _ => type.ToString()
    };

    /// <summary>
    /// The method's own name hides the HoursType type here, so the type is qualified as
    /// Documents.HoursType.
    /// </summary>
    public static HoursType HoursType(this LaborRateType type) => type switch
    {
        LaborRateType.Overtime => Documents.HoursType.OT,
        LaborRateType.DoubleTime => Documents.HoursType.DT,
        LaborRateType.Night => Documents.HoursType.NIGHT,
        _ => Documents.HoursType.REG
    };
}
