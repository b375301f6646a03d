using System.ComponentModel.DataAnnotations;

namespace Cards.Documents;
/// <summary>
/// Generated Enum for AUTO.
/// </summary>
public enum AUTO {
	/// <summary>
	/// AUTO shows an empty display name, so it renders as blank.
	/// </summary>
	[Display(Name = "")]
AUTO,
	[Display(Name = "Yes")]
YES,
	[Display(Name = "No")]
NO
}
