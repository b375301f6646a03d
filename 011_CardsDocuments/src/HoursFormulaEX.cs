namespace Cards.Documents;

/// <summary>
/// Extensions for resolving scope hours at save/calculate time.
/// </summary>
public static class HoursFormulaEX
{
	/// <summary>
	/// Effective field process hours. Evaluates FieldHoursFormula when
	/// present; otherwise returns the concrete Field* properties.
	/// </summary>
	public static (decimal Hours, HoursType HoursType) ResolveFieldHours(this IBaseGroup group)
	{
		// An unusable formula falls back to the stored per-hour value and type, so bad text never
		// zeroes the hours.
		if (group.FieldHoursFormula.TryEvaluate(out var hours, out var type))
			return (hours, type);

		return (group.FieldHoursPer, group.FieldHoursType);
	}

	/// <summary>
	/// Effective shop process hours. Evaluates ShopHoursFormula when
	/// present; otherwise returns the concrete Shop* properties.
	/// </summary>
	public static (decimal Hours, HoursType HoursType) ResolveShopHours(this IBaseGroup group)
	{
		// Same fallback rule as field hours.
		if (group.ShopHoursFormula.TryEvaluate(out var hours, out var type))
			return (hours, type);

		return (group.ShopHoursPer, group.ShopHoursType);
	}
}
