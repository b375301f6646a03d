/*
 * TDocument subclass with one long number starting at zero, shaped like NextShipperNumber.
 */
using Cards.Documents;

namespace Cards.Services;

public class NextWONumber : TDocument
{
    public long number { get; set; } = 0;
}
