/*
 * Setters for ship-to address fields. They throw ArgumentNullException on a null address and store
 * a null value as an empty string, so these methods never write null into a field.
 */
namespace Cards.Documents;

public static class PurchaseOrderShipTo
{
    public static void SetAddress1(address addr, string? value)
    {
        Write(addr, a => a.address1 = Coerce(value));
    }

    public static void SetAddress2(address addr, string? value)
    {
        Write(addr, a => a.address2 = Coerce(value));
    }

    public static void SetCity(address addr, string? value)
    {
        Write(addr, a => a.city = Coerce(value));
    }

    public static void SetState(address addr, string? value)
    {
        Write(addr, a => a.state = Coerce(value));
    }

    public static void SetZip(address addr, string? value)
    {
        Write(addr, a => a.zip = Coerce(value));
    }

    static void Write(address addr, Action<address> assign)
    {
        ArgumentNullException.ThrowIfNull(addr);
        assign(addr);
    }

    static string Coerce(string? value)
    {
        return value ?? string.Empty;
    }
}
