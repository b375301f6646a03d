/*
 * Converts takeoff values between stored numbers and the text shown in bid editors. Zero lengths
 * and weights display as blank, and blank length text parses back to 0, so an empty field
 * round-trips to zero. Minutes go through one shared converter in the current culture. The hours
 * lines show per-piece minutes divided by 60.
 */
using System.Globalization;

using Cards.Documents;

using DorriRio.Converters;

using Calteto.Tools;

namespace DorriRio.Blazor.Bids;

/// <summary>
/// Display + parse rules for takeoff values:
/// Length via <see cref="Calteto.Tools.Length"/> TryParse/ToString (blank = 0);
/// Minutes via <see cref="MinutesOTConverter"/>;
/// hours lines as <c>quan x per/60 = hours</c>.
/// </summary>
internal static class BidTakeoffFormat {
    static readonly MinutesOTConverter MinutesOtConverter = new();

    /// <summary>
    /// Zero maps to empty text, which matches TryParseLength treating blank input as 0.
    /// </summary>
    public static string Length(int length) =>
        length is 0 ? string.Empty : Calteto.Tools.Length.New(length).ToString();

    /// <summary>
    /// Returns false only when non-blank text fails to parse, and length is still 0 in that case.
    /// </summary>
    public static bool TryParseLength(string? text, out int length) {
        length = 0;
        if (string.IsNullOrWhiteSpace(text)) return true;
        if (!Calteto.Tools.Length.TryParse(text, out var parsed)) return false;
        length = (int)parsed;
        return true;
    }

    /// <summary>
    /// N2 follows the current culture. For example, 1234.5 becomes "1,234.50 lbs" under en-US.
    /// </summary>
    public static string Weight(decimal weight) =>
        weight == 0 ? string.Empty : $"{weight:N2} lbs";

    /// <summary>MinutesOT -> display text via the converter.</summary>
    public static string MinutesText(MinutesOT minutes) =>
        ((string?)MinutesOtConverter.Convert(minutes, typeof(string), null,
            CultureInfo.CurrentCulture) ?? string.Empty).Trim();

    public static MinutesOT ParseMinutes(string? value) =>
        (MinutesOT)MinutesOtConverter.ConvertBack(
            value ?? string.Empty, typeof(MinutesOT), null, CultureInfo.CurrentCulture);

    /// <summary>Shop: <c>quan x per/60 = hours</c>.</summary>
    public static string ShopHoursLine(IBasePart part) =>
        HoursLine(part.quan, part.minPer, part.hours);

    public static string FieldHoursLine(IBasePart part) =>
        HoursLine(part.quan, part.fieldMinPer, part.fieldhours);

    /// <summary>
    /// Example: quan 4, minutesPer 90 and total 6 give "4 x 1.5 = 6.0". A zero total leaves the
    /// line ending at "=".
    /// </summary>
    static string HoursLine(int quan, decimal minutesPer, decimal total) =>
        total == 0 ? $"{quan} x {minutesPer / 60m:0.0} ="
                   : $"{quan} x {minutesPer / 60m:0.0} = {total:0.0}";
}
