/*
 * Stores a saved layout as a document with a name, a key and the layout string, each assigned
 * through the inherited Set helper.
 */
namespace Cards.Documents.Docs
{
    [CardsAuthMatchUser("createdById")]
    public class SavedLayout : TDocument
    {
        string? _layout;
        string? _name;
        string? _key;

        public string? Layout
        {
            get => _layout;
            set => Set(ref _layout, value);
        }

        public string? Name
        {
            get => _name;
            set => Set(ref _name, value);
        }

        public string? Key
        {
            get => _key;
            set => Set(ref _key, value);
        }
    }
    
}
