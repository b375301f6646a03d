/*
 * TDocument subclass holding one long number, initialised to zero on construction.
 */
using Cards.Documents;

namespace Cards.Services;

public class NextShipperNumber : TDocument
{
    public long number { get; set; } = 0;
}
