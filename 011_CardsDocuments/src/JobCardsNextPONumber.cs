/*
 * NextPONumber document storing one long number, and a result type exposing NextPONum.
 */
using Calteto.Repository;

namespace Cards.Documents
{
    public class NextPONumber : TDocument
    {
        public long number { get; set; }
    }
    public class NextPONumberResult
    {
        public long NextPONum { get; set; }
    }
}
