/*
 * Converts an implementer into a value of type T through ToType.
 */
namespace Cards.Documents
{
    public interface IToType<T>
    {
        public T ToType();
    }
}
