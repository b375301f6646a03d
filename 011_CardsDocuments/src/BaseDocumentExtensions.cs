/*
 * Extension methods that let code holding only an IDocument raise change notifications. Documents
 * not derived from BaseDocument are ignored without error.
 */
namespace Cards.Documents;

using Calteto.Repository;

public static class BaseDocumentExtensions
{
    public static void RaisePropertyChanged(this IDocument doc, string property)
    {
        if (doc is BaseDocument b)
        {
            b.RaisePropertyChanged(property);
        }
    }

    public static void RaisePropertiesChanged(this IDocument doc, params string[] property)
    {
        if (doc is BaseDocument b)
        {
            b.RaisePropertiesChanged(property);
        }
    }
}
