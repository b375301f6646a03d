namespace Calteto.Data
{
    /// <summary>
    /// A document kept by id, as in the ObservableDictionary buckets of Cards.Documents.Tools.
    /// </summary>
    public abstract class Document
    {
        public string Id { get; set; }
    }

    /// <summary>
    /// Marks a property that is always carried along when changed properties are mapped.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IgnoreAttribute : Attribute
    {
    }
}
