/*
 * Kinds a property can take, from String = 0 through Name = 6.
 */
namespace Cards.Documents
{
    public enum PropertyType
    {
        String, Number, Bool, Date, Array, Object, Name
    }
}
