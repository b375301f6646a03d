/*
 * Pairs a display name with a stored value; the value defaults to the name when none is given.
 */
namespace Cards.Documents;

public class RoleType
{
    public RoleType(string Name, string Value = null)
    {
        this.Name = Name;
        this.Value = Value ?? Name;
    }

    public string Name { get; set; }
    public string Value { get; set; }

}
