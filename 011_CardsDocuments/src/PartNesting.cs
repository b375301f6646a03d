/*
 * Sub-document recording one part's place in a nest: the part and nest ids, a quantity, a length
 * and a cut quantity, each written through the base Set helper.
 */
using Calteto.Documents;
using Calteto.Repository;

namespace Cards.Documents;

public class PartNesting : SubDocument
{
  public string PartId
  {
    get { return _partId; }
    set => Set(ref _partId, value);
  }
  public string NestId
  {
    get { return _nestId; }
    set => Set(ref _nestId, value);
  }
  public int quan
  {
    get { return _quan; }
    set => Set(ref _quan, value);
  }
  public int length
  {
    get { return _length; }
    set => Set(ref _length, value);
  }
  public int cutQuan
  {
    get { return _cutQuan; }
    set => Set(ref _cutQuan, value);
  }

  private string _partId;
  private string _nestId;
  private int _quan;
  private int _length;
  private int _cutQuan;
}
