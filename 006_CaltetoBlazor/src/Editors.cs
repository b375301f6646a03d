/*
 * Specialised grid column types that differ only in how they convert cell values. Each constructor
 * installs a ToStringFunc that formats the value for display. Some also install a FromStringFunc
 * that turns edited text back into a typed value for commit. In most of these columns a value of
 * an unexpected type formats to an empty string, so a column bound to the wrong property type
 * shows blank cells rather than failing.
 */
using Calteto.Tools;
using Calteto.Repository;
using System;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MudBlazor.Utilities;
using Calteto.Blazor.Tools;
using System.Text.Json;

namespace Calteto.Blazor
{
    /// <summary>
    /// Cells hold integers, and their text is shown and parsed through Length.
    /// </summary>
    public class LengthColumn : TEditColumn
    {
        public LengthColumn()
        {
            ToStringFunc = (val) =>
            {
                if (val is int i)
                {
                    return Length.New(i).ToString();
                }
                else return "";
            };
            FromStringFunc = (val) =>
            {
                if (val is string s)
                {
                    // A successful parse commits lVal.Value; failed parses and non-string input
                    // both fall through to 0.
                    if (Length.TryParse(s, out var lVal)) return lVal.Value;
                }
                return 0;
            };
        }
    }

    public class CurrencyColumn : TEditColumn
    {
        public CurrencyColumn()
        {
            ToStringFunc = (val) =>
            {
                if (val is decimal d)
                {
                    // The "C" format uses the current culture's currency symbol and decimal
                    // places. This column sets no FromStringFunc of its own.
                    return d.ToString("C");
                }
                else if (val is double dbl)
                {
                    return dbl.ToString("C");
                }
                else if (val is float flt)
                {
                    return flt.ToString("C");
                }
                else return "";
            };
        }
    }

    public class DecimalColumn : TEditColumn
    {
        public DecimalColumn()
        {
            ToStringFunc = (val) =>
            {
                if (val is decimal d)
                {
                    // N2 adds group separators and exactly two decimals, so 1234.5 shows as
                    // 1,234.50 under an en-US culture.
                    return d.ToString("N2");
                }
                else if (val is double dbl)
                {
                    return dbl.ToString("N2");
                }
                else return "";
            };
        }
    }

    public class CostPerColumn : TEditColumn
    {
        public CostPerColumn()
        {
            ToStringFunc = (val) =>
            {
                if (val is decimal d)
                {
                    // Keeps at least one and at most six decimals, so 2 shows as 2.0 and 0.1234567
                    // as 0.123457.
                    return d.ToString("0.0#####");
                }
                else if (val is double dbl)
                {
                    return dbl.ToString("0.0#####");
                }
                else return "";
            };
        }
    }

    public class IntColumn : TEditColumn
    {
        public IntColumn()
        {
            // Overrides the column's AlphaNumeric default sort type.
            SortType = SortType.Regular;
            ToStringFunc = (val) => val.ToString();
            // An int passes through, "42" becomes 42, an unparsable string such as "4x" becomes
            // null, and any other type is returned unchanged.
            FromStringFunc = (str) =>
            {
                if (str is int i) return i;
                else if (str is string s)
                {
                    if (int.TryParse(s, out var parsed)) return parsed;
                    else return null;
                }
                else return str;
            };
        }
    }

    public class EnumColumn<EType> : TComboColumn where EType : struct, Enum
    {
        public EnumColumn() : base()
        {
            // The combo offers every value defined on EType.
            Items = Enum.GetValues<EType>().ToList();
            FromStringFunc = (str) =>
            {
                if (str is EType t) return t;
                else if (str is string s)
                {
                    // Enum.TryParse without ignoreCase is case-sensitive and also accepts numeric
                    // strings, so "7" parses even if no member has that value.
                    if (Enum.TryParse<EType>(s, out var i)) return i;
                    else return null;
                }
                else return null;
            };
            ToStringFunc = (val) =>
            {
                if (val is EType e)
                {
                    return e.ToString();
                }
                else return "not " + typeof(EType).Name + " enum";
            };
        }
    }

}
