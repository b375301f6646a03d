/*
 * Takeoff status values, each carrying a Display name for user-facing lists, plus Auto and Hold.
 */
using System.ComponentModel.DataAnnotations;

namespace Cards.Documents
{
	/// <summary>
	/// No explicit values, so members number 0 to 15 in declaration order, AUTO being 0 and HOLD
	/// 15; inserting or reordering members shifts the number of every later one.
	/// </summary>
	public enum TakeoffStatus
	{
		[Display(Name = "Auto")]
		AUTO,

		[Display(Name = "New")]
		NEW,

		[Display(Name = "Approval")]
		APPROVAL,

		[Display(Name = "Back from Approval")]
		BACK,

		[Display(Name = "Material Order")]
		ORDER,

		[Display(Name = "Fabrication")]
		FABRICATION,

		[Display(Name = "Cut")]
		CUT,

		[Display(Name = "Layout")]
		LAYOUT,

		[Display(Name = "Welding")]
		WELDING,

		[Display(Name = "Ready for Paint/Galv")]
		PAINTGALV,

		[Display(Name = "At Painter")]
		PAINTING,

		[Display(Name = "At Galvanize")]
		GALVANIZE,

		[Display(Name = "Ready to Ship")]
		READYTOSHIP,

		[Display(Name = "Shipped")]
		SHIPPED,

		[Display(Name = "Complete")]
		COMPLETE,

		[Display(Name = "Hold")]
		HOLD
	}
}
