/*
 * Supplies an id and name, taken from a linked prospect when one is set and otherwise from locally
 * stored values.
 */
namespace Cards.Documents
{
    public class miniProspect
    {
        /// <summary>
        /// Setters write only the fallback fields.
        /// </summary>
        public string Id 
        { 
            get => this._pros?.Id ?? this._id;
            set => this._id = value;
        }

        public string Name
        {
            get => this._pros?.name ?? this._name;
            set => this._name = value;
        }

        public void Link(prospect p)
        {
            this._pros = p;
        }

        private prospect? _pros = null;

        private string? _name = null;

        private string? _id = null;
    }
}
