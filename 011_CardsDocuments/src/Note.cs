/*
 * Sub-document holding a free-text description and tags, both set through the base Set method.
 */
using Calteto.Documents;

namespace Cards.Documents
{
    public class Note : SubDocument
    {
        private string description;
        public string Description { get => description; set => Set(ref description, value); }
        private string tags;
        public string Tags { get => tags; set => Set(ref tags, value); }
    }
}
