/*
 * Date bounds FROM, TO, RANGE and EXACT, numbered 0 to 3.
 */
namespace Cards.Documents;

public enum DateRangeType
{
    FROM = 0,
    TO = 0x01,
    RANGE = 0x02,
    EXACT = 0x03
}
