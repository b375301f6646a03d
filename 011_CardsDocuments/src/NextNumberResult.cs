/*
 * Result type carrying one long NextNumber value.
 */
using Calteto.Repository;

namespace Cards.Documents
{
    public class NextNumberResult
    {
        public long NextNumber { get; set; }
    }
}
