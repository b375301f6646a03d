/*
 * Chooses which property name to bind for a given data context.
 */
namespace Cards.Micro
{
    public interface IBindSelector
    {
        string GetPropertyName(object datacontext);
    }
}
