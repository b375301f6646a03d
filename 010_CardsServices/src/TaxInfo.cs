namespace Cards.Services;

using System.Linq;

/// <summary>
/// Tax info result from the server
/// </summary>
public class TaxInfo
{
	/// <summary>
	/// The county
	/// </summary>
	public string? county { get; set; }
	/// <summary>
	/// The city
	/// </summary>
	public string? city { get; set; }
	/// <summary>
	/// The total rate
	/// </summary>
	public double rate { get; set; }
}
