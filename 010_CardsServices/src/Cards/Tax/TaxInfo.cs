/*
 * Holds the result of a tax rate lookup for an address.
 */
namespace Cards.Tax;

public class TaxInfo
{
    public string county { get; set; }
    public string city { get; set; }
    public double rate { get; set; }
}
