/*
 * Which part has focus: INT, DATE or TIME.
 */
namespace DorriRio
{
    public enum IntDateTimeFocus
    {
        INT, DATE, TIME
    }
}
