/*
 * Kinds of binding target: event, property or control.
 */
namespace Cards.Micro
{
    public enum BindType
    {
        EVENT,
        PROPERTY,
        CONTROL
    }
}
