/*
 * Immutable customer record whose text form prefers the nickname, falling back to the full name
 * when the nickname is empty.
 */
using Calteto.Tools;

namespace Cards.Documents
{
    public record customerRecord(string Id, string Name, string Nickname, addressRecord address)
    {
        public static readonly customerRecord Empty = new(string.Empty, string.Empty, string.Empty, addressRecord.Empty);

        public string Display
        {
            get
            {
                if (Nickname.IsEmpty())
                    return Name;
                else
                    return Nickname;
            }
        }

        /// <summary>
        /// Returns Display, so string interpolation and concatenation show the nickname-or-name
        /// choice rather than the record's member list.
        /// </summary>
        public override string ToString()
        {
            return Display;
        }
    }
}
