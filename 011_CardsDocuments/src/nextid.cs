/*
 * Pairs a string identifier with a long counter value.
 */
namespace Cards.Documents
{
    public class nextid
    {
        public string  Id         { get; set; }
        public long     value       { get; set; }
    }
}
