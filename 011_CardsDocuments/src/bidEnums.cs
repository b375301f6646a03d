/*
 * Bid-related enums, several giving each member its own bit so that values combine with bitwise
 * OR. For example, costdesig.EA | costdesig.FT is 3, and NONE = 0 means no bits set. No [Flags]
 * attribute is declared, so ToString of a combination such as 3 prints the number rather than the
 * member names.
 */
namespace Cards.Documents
{
	public enum costdesig
	{
		NONE = 0,
		EA = 1 << 0,
		FT = 1 << 1,
		SF = 1 << 2,
		LB = 1 << 3,
		LOT = 1 << 4,
		CWT = 1 << 5,
		CFT = 1 << 6,
		C = 1 << 7,
	}
	public enum weightdesig
	{
		NONE = 0,
		FT = 1 << 0,
		SF = 1 << 1,
		LOT = 1 << 2,
		EA = 1 << 3,
		PL = 1 << 4,
	}
	public enum communicationType
	{
		[System.ComponentModel.Description("None")] NONE = 0,
		[System.ComponentModel.Description("Phone")] PHONE = 1 << 0,
		[System.ComponentModel.Description("Fax")] FAX = 1 << 1,
		[System.ComponentModel.Description("Cell")] CELL = 1 << 2,
		[System.ComponentModel.Description("Email")] EMAIL = 1 << 3,
		[System.ComponentModel.Description("Other")] OTHER = 1 << 4,
	}

	/// <summary>
	/// Defaults give ADD 0 through BASE 4, the same names in the same order as bidAlternateType, so
	/// a numeric cast between the two maps each member to its namesake.
	/// </summary>
	public enum bidPriceType
	{
		[System.ComponentModel.DataAnnotations.Display(Name = "Add")] ADD, 
		[System.ComponentModel.DataAnnotations.Display(Name = "Deduct")] DEDUCT, 
		[System.ComponentModel.DataAnnotations.Display(Name = "Include in Base")] INCLUDED, 
		[System.ComponentModel.DataAnnotations.Display(Name = "Difference")] DIFFERENCE, 
		[System.ComponentModel.DataAnnotations.Display(Name = "Base Price")] BASE
	}

	public enum bidAlternateType{ADD,DEDUCT,INCLUDED,DIFFERENCE,BASE}

	/// <summary>
	/// Bit flags up to YIW = 128, one bit for each of the eight kinds after NONE.
	/// </summary>
	public enum prospectType { NONE=0, VENDER = 1 << 0, CONTRACTOR = 1 << 1, CUSTOMER = 1 << 2, ARCHITECT = 1 << 3, ENGINEER = 1 << 4, OWNER = 1 << 5, OTHER = 1 << 6, YIW = 1 << 7 }
}
