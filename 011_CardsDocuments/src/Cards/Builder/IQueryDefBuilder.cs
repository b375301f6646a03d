using Cards.Documents;


namespace Cards.Builder;

public interface IQueryDefBuilder
{
    public Boolean Execute { get; set; }
    public String QueryText {  get; set; }
    // Create a dictionary to hold query parameters.
    // The key is the parameter name, and the value is the QueryPropertyValue object.
    // It's essential that the key to the dictionary have an @ at the start such as @paramNameOne
    public Dictionary<String, QueryPropertyValue> parameters { get; }
    public void AddParameter(String property, QueryPropertyValue value);
    public String ParameterNameCounter(String name);
}
