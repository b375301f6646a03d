/*
 * Holds one query condition: property name and type, operation, one value or several, and two
 * designators that default to "r".
 */
namespace Cards.Documents;

public record QueryPropertyValue
{
    public string PropertyDesig { get; set; } = "r";

    public string PropertyName { get; set; }

    public Object Value { get; set; }

    public string ValueDesig { get; set; } = "r";

    public PropertyType PropertyType { get; set; }

    public OperationType OperationType { get; set; }

    public IEnumerable<Object> Values { get; set; }
}
