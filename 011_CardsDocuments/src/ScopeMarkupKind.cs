/*
 * Format of scope markup text: Rtf, Html or Markdown.
 */
namespace Cards.Documents;

public enum ScopeMarkupKind
{
    Rtf,
    Html,
    Markdown
}
