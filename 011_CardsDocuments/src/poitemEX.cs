/*
 * Receipt arithmetic for PO lines: 10 ordered with receipts of 4 and 7 leaves -1 unreceived, which
 * counts as both all received and over-received. Copy clones a line with a new id.
 */
using Calteto.Repository;

namespace Cards.Documents;

public static class poitemEX
{
  public static bool AllReceived(this poitem p)
  {
    return p.UnReceived() <= 0;
  }
  public static int UnReceived(this poitem p)
  {
    return p.quan - p.Receipts.Sum(r => r.quan);
  }
  public static bool OverReceived(this poitem p)
  {
    return p.UnReceived() < 0;
  } 
  

  public static poitem Copy(this poitem p)
  {
    var copy = p.CloneNew<poitem>();
    copy.SetNewId();
    return copy;
  }
}
