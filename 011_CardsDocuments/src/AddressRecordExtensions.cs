/*
 * Formats any IAddress as text in two layouts, skipping parts that are null or whitespace and
 * placing separators only between parts that are present. ToSingleLineString joins everything with
 * ", ", except that state and ZIP are joined by a space. ToMultiLineString puts each street line
 * on its own line and ends with an unterminated city, state and ZIP line. Only the city is
 * trimmed; the other parts are appended as stored.
 */
using System.Text;

namespace Cards.Documents
{
    public static class AddressRecordExtensions
    {
        /// <summary>
        /// Returns a properly formatted single-line address string.
        /// </summary>
        public static string ToSingleLineString(this IAddress? a)
        {
            // A null address yields an empty string rather than throwing, so callers can format an
            // optional address directly.
            if (a == null)
                return string.Empty;

            var sb = new StringBuilder();
            bool needsComma = false, needsSpace = false;

            bool hasAddress1 = !string.IsNullOrWhiteSpace(a.address1);
            bool hasAddress2 = !string.IsNullOrWhiteSpace(a.address2);
            bool hasCity = !string.IsNullOrWhiteSpace(a.city);
            bool hasState = !string.IsNullOrWhiteSpace(a.state);
            bool hasZip = !string.IsNullOrWhiteSpace(a.zip);

            if (hasAddress1)
            {
                sb.Append(a.address1);
                // A comma follows a part only if some later part exists, so there is never a
                // trailing separator.
                if (hasAddress2 || hasCity || hasState || hasZip)
                    sb.Append(", ");
            }

            if (hasAddress2)
            {
                sb.Append(a.address2);
                if (hasCity || hasState || hasZip)
                    sb.Append(", ");
            }

            // With city "Reno" and ZIP "89501" but no state, this gives "Reno, 89501"; adding
            // state "NV" gives "Reno, NV 89501".
            if (hasCity)
            {
                sb.Append(a.city!.Trim());
                if (hasState || hasZip)
                    sb.Append(", ");
            }

            if (hasState)
                sb.Append(a.state);

            if (hasZip)
            {
                // The space is added only when a state precedes the ZIP, since the city branch
                // already ended with ", ".
                if (hasState)
                    sb.Append(" ");
                sb.Append(a.zip);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns a multiline (street/city/state/zip) formatted address.
        /// </summary>
        public static string ToMultiLineString(this IAddress? a)
        {
            if (a == null)
                return string.Empty;

            var sb = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(a.address1))
                sb.AppendLine(a.address1);

            if (!string.IsNullOrWhiteSpace(a.address2))
                sb.AppendLine(a.address2);

            bool hasCity = !string.IsNullOrWhiteSpace(a.city);
            bool hasState = !string.IsNullOrWhiteSpace(a.state);
            bool hasZip = !string.IsNullOrWhiteSpace(a.zip);

            if (hasCity)
            {
                sb.Append(a.city!.Trim());
                if (hasState || hasZip) sb.Append(", ");
            }

            if (hasState)
                sb.Append(a.state);

            if (hasZip)
            {
                if (hasState) sb.Append(" ");
                sb.Append(a.zip);
            }

            return sb.ToString();
        }
    }
}
