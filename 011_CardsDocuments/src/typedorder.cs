/*
 * Gives typed orders a prospect link of a chosen type, vendor contacts, search words and a Glue
 * collection. It also defines a JSON converter base that forwards every call to an inner converter
 * made by its subclass.
 */
using Calteto.Tools;
using Calteto.Repository;
using Newtonsoft.Json;

namespace Cards.Documents
{
    public abstract partial class typedorderbase<TItem, TProspect> : itemorderbase<TItem>, IJobNumbers, ISearchWords, IGlueable, IGlueTarget
        where TItem : orderitem where TProspect : prospectLink
    {
        /// <summary>
        /// The as cast makes this null when GetProspect returns nothing or returns a link of
        /// another type.
        /// </summary>
        [JsonIgnore]
        public TProspect? prospect
        {
            get => this.GetProspect() as TProspect;
        }

        [JsonIgnore]
        public IEnumerable<contactLink?> VendorContacts => this.VendorContacts<TItem,TProspect>().Select(c => new contactLink(c));


        /// <summary>
        /// Search words come from the order number, prospect name, contact name and single-line
        /// ship-to address, with the job numbers appended.
        /// </summary>
        public string[] SearchWords => SearchWorkExtensions.GetSearchWords(this, new string[] { number.ToString(), this.GetProspect()?.Name, this.contact?.Name, this.ShipToAddress?.SingleLine }).AddRange(this.JobNumbers);

        /// <summary>
        /// Creates the Glue collection owned by this order under the property name Glue.
        /// </summary>
        public typedorderbase() : base()
        {
            this._glue = new ObservableDocumentCollection<Glue>(this, "Glue");
        }

        public ObservableDocumentCollection<Glue> Glue
        {
            get => _glue;
            set => this.Set(ref _glue, value, "Glue");
        }
    }

    public abstract class JsonConverterWrapper : Newtonsoft.Json.JsonConverter
    {
        protected abstract Newtonsoft.Json.JsonConverter CreateConverter();

        protected Newtonsoft.Json.JsonConverter conv;

        /// <summary>
        /// CreateConverter runs inside this base constructor, before any derived constructor body,
        /// so it can't depend on state that body sets.
        /// </summary>
        public JsonConverterWrapper()
        {
            Initialize();
        }
        private void Initialize()
        {
            this.conv = CreateConverter();
        }
        public override bool CanConvert(Type objectType)
        {
            return this.conv.CanConvert(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return this.conv.ReadJson(reader, objectType, existingValue, serializer);
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            this.conv.WriteJson(writer, value, serializer);
        }
    }
}
