/*
 * Two documents, NextWONumber and NextShipperNumber, each storing one long number.
 */
using Calteto.Repository;

namespace Cards.Documents
{
    public class NextWONumber : TDocument
    {
        public long number { get; set; }
    }
    public class NextShipperNumber : TDocument
    {
        public long number { get; set; }
    }
}
