/*
 * Document that carries a year and a number as plain integers.
 */
using Cards.Documents;

namespace Cards.Services
{
    public class NextJobNumber : TDocument
    {
        public int year { get; set; }
        public int number { get; set; }

    }
}
