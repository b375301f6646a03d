/*
 * Declares a screen contract: attach a view object, and enumerate its views by a requested type.
 */
namespace Cards.Micro
{
    public interface IScreen
    {
        void AttachView(object view);
        IEnumerable<T> GetViews<T>();
    }
}
