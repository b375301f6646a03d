namespace Cards.Services;

/// <summary>
/// Sales tax rate of an address as the server's SalesTax lookup reports it.
/// </summary>
public class TaxRate
{
	public string? County { get; set; }
	public string? City { get; set; }
	/// <summary>
	/// The combined rate as a fraction, e.g. 0.095 for 9.5%.
	/// </summary>
	public decimal Rate { get; set; }
}

/// <summary>
/// The SalesTax reply: <c>{ "rate": { "county", "city", "rate" } }</c>.
/// </summary>
public class SalesTaxResponse
{
	public TaxRate? rate { get; set; }
}
