/*
 * Specializes EnumList for DateRangeType values and adds no members of its own.
 */
namespace Cards.Documents;

using Calteto.Tools;

public class DateRangeTypeList : EnumList<DateRangeType>
{
}
