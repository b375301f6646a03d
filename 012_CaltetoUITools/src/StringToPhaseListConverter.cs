/*
 * Turns text such as "3x A; 2@B" into a read-only list of (quantity, phase) tuples, here [(3,
 * "A"), (2, "B")], for a binding. The regex is built once in the constructor and reused by every
 * Convert call, and converting back always yields null.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace Calteto.UI.Tools
{
    /// <summary>
    /// Converter of PhasingText dependency property to string representation of Phasing List.
    /// </summary>
    public class StringToPhaseListConverter : IValueConverter
    {
        RegexOptions myRegexOptions;
        Regex myRegex;
        string strRegex = @"(?<quan>\d+)\s*[*@x:]\s*(?<phase>[^\s;,]+)\s*([\s;,]|$)";

        public StringToPhaseListConverter()
        {
            // The regex is built with myRegexOptions at its default, none, so matching is
            // case-sensitive and an uppercase X is not a separator.
            myRegex = new Regex(strRegex, myRegexOptions);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            List<Tuple<int, string>> phaseList = new List<Tuple<int, string>>();
            if (value != null)
            {
                string text = value.ToString();
                foreach (Match match in myRegex.Matches(text))
                {
                    if (match.Success)
                    {
                        int quan;
                        // A digit run too large for int, such as 99999999999, fails to parse, so
                        // that pair is dropped.
                        if (int.TryParse(match.Groups["quan"].Value, out quan))
                        {
                            string phase = match.Groups["phase"].Value;
                            var newItem = new Tuple<int, string>(quan, phase);
                            phaseList.Add(newItem);
                        }
                    }
                }
            }
            // Null or unmatched text gives an empty list rather than null.
            return phaseList.AsReadOnly();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }//StringToPhaseListConverter class ends
}
