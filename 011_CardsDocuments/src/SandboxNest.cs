/*
 * Nesting sandbox document with a name, a nest result and a summary that JSON serialization skips;
 * the constructor creates the Parts and Stock collections bound to this document under their
 * property names.
 */
using System.Text.Json.Serialization;

namespace Cards.Documents;

public partial class SandboxNest : TDocument
{
  public SandboxNest()
  {
    Parts = new ObservableDocumentCollection<NestingItem>(this, nameof(Parts));
    Stock = new ObservableDocumentCollection<NestingItem>(this, nameof(Stock));
  }

  public string Name
  {
    get => _name;
    set => Set(ref _name, value);
  }

  public NestResult Result
  {
    get => _result;
    set => Set(ref _result, value);
  }

  [JsonIgnore]
  public string Summary
  {
    get => _summary;
    set => Set(ref _summary, value);
  }

  private string _name;
  private NestResult _result;
  private string _summary;
}
