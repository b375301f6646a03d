/*
 * Builds a comma-separated summary of filters as "Title: value" pairs, adding a pair only when its
 * value is set. The first flag suppresses the separator before the first pair. For example,
 * Add("abc", "Customer") followed by Add(5, "ActiveDays") gives "Customer: abc, ActiveDays: 5".
 */
using System;
using System.Linq;
using System.Text;
using Calteto.Tools;

namespace Cards.Documents
{
    public class FilterString
    {
        StringBuilder sb = new StringBuilder();
        private bool first = true;

        public void Add(string str, string title)
        {
            if(str.NotEmpty())
            {
                AppendSeparator();
                sb.Append($"{title}: {str}");
            }
        }

        public void Add(double? str, string title)
        {
            if (str != null)
            {
                AppendSeparator();
                // The "0" format drops the fraction, so 2.6 is written as "3".
                sb.Append($"{title}: {str:0}");
            }
        }

        private void AppendSeparator()
        {
            if (!first)
                sb.Append(", ");
            else
                first = false;
        }

        public void Add(int? str, string title)
        {
            if (str != null)
            {
                AppendSeparator();
                sb.Append($"{title}: {str}");
            }
        }

        /// <summary>
        /// Only true is written; false and null leave no pair. AddDoubleBool, by contrast, writes
        /// both true and false.
        /// </summary>
        public void AddBool(bool? val, string title)
        {
            if (val == true)
            {
                Add("true", title);
            }
        }

        public void AddDoubleBool(bool? val, string title)
        {
            if (val == true)
            {
                Add("true", title);
            }
            else if (val == false)
            {
                Add("false", title);
            }
        }

        public void AddEnum(EnumName? val, string title)
        {
            if(val != null)
            {
                Add(val.Value.Name, title);
            }
        }

        public void AddEnum<T>(T? val, string title) where T: struct, Enum
        {
            if (val != null)
            {
                Add(val.ToString(), title);
            }
        }

        /// <summary>
        /// Skipped when the range is null or has no value. The text comes from the range's own
        /// ValueString.
        /// </summary>
        public void AddDate(DateRange date, string title)
        {
            if (date != null && date.HasValue)
                Add(date.ValueString, title);
        }

        public override string ToString()
        {
            return sb.ToString();
        }

    }
}
