/*
 * Holds a scope text and its exclusions text as editable strings.
 */
namespace Cards.Documents
{
    public interface ITextScope
    {
        string Scope { get; set; }
        string Exclusions { get; set; }
    }
}
