/*
 * TDocument subclass carrying a single long number, which starts at the default of zero.
 */
using Cards.Documents;

namespace Cards.Services;

public class NextPONumber: TDocument
{
    public long number { get; set; }
}
