/*
 * Backs the Parts and Stock of SandboxNest with fields; both setters pass the field by ref to
 * SetCollection instead of assigning it.
 */
namespace Cards.Documents;

public partial class SandboxNest
{
  private ObservableDocumentCollection<NestingItem> _parts;
  private ObservableDocumentCollection<NestingItem> _stock;

  public ObservableDocumentCollection<NestingItem> Parts
  {
    get => _parts;
    set => SetCollection(ref _parts, value);
  }

  public ObservableDocumentCollection<NestingItem> Stock
  {
    get => _stock;
    set => SetCollection(ref _stock, value);
  }
}
