/*
 * Sub-document stored under a named property of its parent, holding an optional base metal
 * description and thickness as plain strings.
 */
using Calteto.Documents;
using Calteto.Repository;

namespace Cards.Documents
{
    public class BaseMetals : SubDocument
    {
        public BaseMetals(IDocument parent, string prop) : base(parent, prop)
        {
        }

        public string? Description { get; set; }

        public string? Thickness { get; set; }
    }
}
