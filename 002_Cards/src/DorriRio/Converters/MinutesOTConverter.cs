/*
 * WPF value converter that shows durations as short text such as "2h 30m" or "45 min" and parses
 * such text back. Convert reads an int as minutes and a double or decimal as hours, and adds a
 * type tag for MinutesOT and HoursOT values. ConvertBack chooses minutes, hours or a tagged value
 * from the target type. One shared regex reads the number, and ExtractHoursType reads the tag from
 * the same text. Text that cannot be parsed yields zero rather than an error.
 */
using Cards.Documents;
using System;
using System.Globalization;
using System.Windows.Data;
using Calteto.Tools;

namespace DorriRio.Converters
{
	public class MinutesOTConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{

			// Minutes are turned into hours before formatting, so 90 gives 1.5 hours, which shows
			// as "1h 30m".
			if (value is int)
			{
				int i = (int)value;
				return MinutesString(i);
			}
			if (value is double)
			{
				double d = (double)value;
				return HoursString((decimal)d);
			}
			if (value is decimal)
			{
				decimal d = (decimal)value;
				return HoursString(d);
			}

			if (value is MinutesOT mot)
			{
				string result = MinutesString(mot.Minutes);
				string ot = OTString(mot.HoursType);

				return result + " " + ot;
			}
			if (value is HoursOT hot)
			{
				string result =  HoursString(hot.Hours);
				string ot = OTString(hot.HoursType);

				return result + " " + ot;
			}
			return null;
		}

		/// <summary>
		/// Types not listed here, such as AUTO, give an empty tag, so a tagged result then ends in
		/// a single space.
		/// </summary>
		private static string OTString(HoursType ht)
		{
			return ht switch
			{
				HoursType.OT => "OT",
				HoursType.DT => "DT",
				HoursType.OTP => "OTP",
				HoursType.DTP => "DTP",
				HoursType.NIGHT => "NIGHT",
				_ => "",
			};
		}

		private static string MinutesString(decimal minutes)
		{
			return HoursString(minutes / (decimal)60.0);
		}
		
		/// <summary>
		/// For 2.75 hours, fullhours is 2 and mins is 45, giving "2h 45m". For 3.0 the result is
		/// "3h", and for 0.5 it is "30 min". The minutes are rounded to zero places by
		/// MathExt.RoundTo.
		/// </summary>
		private static string HoursString(decimal rawhours)
		{
			decimal hours = rawhours;
			int fullhours = (int)Math.Floor(hours);
			decimal mins = (hours - fullhours) * 60;
			decimal roundedmins = MathExt.RoundTo(mins, 0);
			// The output falls back to minutes only when there is no whole hour, so zero gives "0
			// min".
			if (roundedmins > 0 && fullhours > 0)
				return $"{fullhours}h {roundedmins}m";
			else if (fullhours > 0)
				return $"{fullhours}h";
			else
				return $"{roundedmins} min";

		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// int targets get minutes and double targets get hours. Text that does not parse gives 0.
			if (targetType == typeof(int))
				return ConvertToMinutes(value);
			if (targetType == typeof(double))
				return (double)ConvertToHours(value);
			if (targetType == typeof(MinutesOT))
			{
				return ConvertToMinutesOT(value);
			}
			if (targetType == typeof(HoursOT))
			{
				return ConvertToHoursOT(value);
			}
			return null;
		}

		/// <summary>
		/// Anything other than a string gives zero minutes of AUTO type.
		/// </summary>
		private MinutesOT ConvertToMinutesOT(object value)
		{
			// The number and the tag are read separately from the same string, so "1h 30m OT"
			// gives 90 minutes of OT.
			if (value is string stringValue)
			{
				decimal minutes = ConvertToMinutes(stringValue);
				HoursType ot = ExtractHoursType(value);

				return new MinutesOT(minutes, ot);
			}
			return new MinutesOT(0M, HoursType.AUTO);
		}
		private HoursOT ConvertToHoursOT(object value)
		{
			if (value is string stringValue)
			{
				decimal hours = ConvertToHours(stringValue);
				HoursType ot = ExtractHoursType(value);

				return new HoursOT(hours, ot);
			}
			return new HoursOT(0.0M, HoursType.AUTO);
		}

		private HoursType ExtractHoursType(object value)
		{
			if (value is string stringValue)
			{
				// Check for more specific patterns first, then fallback to general ones
				// Check for OTP first before General OT, since General OT contains "OT" substring
				if (stringValue.IndexOf("OTP", StringComparison.OrdinalIgnoreCase) >= 0)
					return HoursType.OTP;
				if (stringValue.IndexOf("DTP", StringComparison.OrdinalIgnoreCase) >= 0)
					return HoursType.DTP;
				if (stringValue.IndexOf("NIGHT", StringComparison.OrdinalIgnoreCase) >= 0)
					return HoursType.NIGHT;
				// Then check for regular OT before checking for N to avoid parsing "OT" as Night
				if (stringValue.IndexOf("OT", StringComparison.OrdinalIgnoreCase) >= 0)
					return HoursType.OT;
				if (stringValue.IndexOf("DT", StringComparison.OrdinalIgnoreCase) >= 0)
					return HoursType.DT;
				// Check for standalone N after OT to ensure N isn't part of "OT" 
				if (System.Text.RegularExpressions.Regex.IsMatch(stringValue, @"\bN\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant))
					return HoursType.NIGHT;

			}

			// Text with no recognised tag, and any non-string value, is AUTO.
			return HoursType.AUTO;
		}

		/// <summary>
		/// At the first position where any alternative matches, the alternatives are tried from
		/// left to right: an "h m" pair, hours alone, minutes alone, decimal minutes with "m", a
		/// decimal number and then an integer. Only this first match is used. For example, "1.5m"
		/// fails "\d+\s*m" at the dot and so matches as decimal minutes, and "90" matches none of
		/// the forms with a dot and is caught as an integer. The pattern is case-sensitive.
		/// </summary>
		private System.Text.RegularExpressions.Regex regx = new System.Text.RegularExpressions.Regex(@"(?<hour>\d+\s*h)\s*(?<min>\d+\s*m)|(?<hour>\d+\s*h)|(?<min>\d+\s*m)|(?<min>((\d+\.\d+)|(0?\.\d+)|(\d+\.0?))m)|(?<dec>\d+\.\d+)|(?<dec>0?\.\d+)|(?<dec>\d+\.0?)|(?<int>\d+)");

		private decimal ConvertToMinutes(object value)
		{
			if (value is string stringValue)
			{
				var match = regx.Match(stringValue);

				decimal hours = 0.0M;
				decimal mins = 0.0M;

				var hourGroup = match.Groups["hour"];
				var minGroup = match.Groups["min"];
				var decGroup = match.Groups["dec"];
				var intGroup = match.Groups["int"];
				// For "1h 30m" the groups hold "1h" and "30m", and the units are stripped before
				// parsing, giving 1 * 60 + 30 = 90.
				if (hourGroup.Success || minGroup.Success)
				{
					if (hourGroup.Success)
					{
						string hourValue = hourGroup.Value.Replace("h", "");
						hours = GetDecimal(hourValue);
					}

					if (minGroup.Success)
					{
						string minValue = minGroup.Value.Replace("m", "");
						mins = GetDecimal(minValue);
					}
					return (hours * 60.0M) + mins;
				}
				else if (decGroup.Success)
				{
					return GetDecimalTimes60(decGroup.Value);
				}
				else if (intGroup.Success)
				{
					return GetDecimalTimes60(intGroup.Value);
				}
			}

			// This is reached when nothing matched or the value is not a string. A null from the
			// "as" cast fails TryParse and gives 0.
			return GetDecimalTimes60(value as string);
		}
		/// <summary>
		/// This follows the same matching as ConvertToMinutes but returns hours. "1h 30m" and "90m"
		/// both give 1.5, while a bare "90" gives 90 hours.
		/// </summary>
		private decimal ConvertToHours(object value)
		{
			if (value is string stringValue)
			{
				var match = regx.Match(stringValue);

				decimal hours = 0.0M;
				decimal mins = 0.0M;

				var hourGroup = match.Groups["hour"];
				var minGroup = match.Groups["min"];
				var decGroup = match.Groups["dec"];
				var intGroup = match.Groups["int"];

				if (hourGroup.Success || minGroup.Success)
				{
					if (hourGroup.Success)
					{
						string hourValue = hourGroup.Value.Replace("h", "");
						hours = GetDecimal(hourValue);
					}

					if (minGroup.Success)
					{
						string minValue = minGroup.Value.Replace("m", "");
						mins = GetDecimal(minValue);
					}
					return hours + (mins / 60.0M);
				}
				else if (decGroup.Success)
				{
					return GetDecimal(decGroup.Value);
				}
				else if (intGroup.Success)
				{
					return GetDecimal(intGroup.Value);
				}
			}

			return GetDecimal(value as string);
		}
		/// <summary>
		/// The result is rounded to one decimal place, for example "0.01" becomes 0.6.
		/// </summary>
		private decimal GetDecimalTimes60(string value)
		{
			// Without a format provider, parsing follows the current thread culture.
			if (decimal.TryParse(value, out decimal dec))
				return MathExt.RoundTo(dec * 60, 1);

			return 0.0M;
		}
		private decimal GetDecimal(string value)
		{
			if (decimal.TryParse(value, out decimal dec))
				return dec;

			return 0.0M;
		}
	}
}
