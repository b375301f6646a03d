/*
 * Holds the result of processing a material size: the formatted size text, lengths pulled out as
 * width and length moves, and extra words. FullSize rebuilds the size with each positive width
 * move appended as inch text after an x.
 */
using System.Text;
using Calteto.Tools;

namespace Cards.Documents;

public struct PSize
{
  public string databaseSize { get; set; }

  public string excessInfo { get; set; }

  public Length lengthMove { get; set; }

  public string size { get; set; }

  public string FullSize
  {
    get
    {
      if (widthMove.Count > 0)
      {
        var sb = new StringBuilder(widthMove.Count);
        sb.Append(size);
        foreach (var width in widthMove)
        {
          if (width.Value > 0)
          {
            sb.Append('x');
            sb.Append(width.ToInchString());
          }
        }
        return sb.ToString();
      }
      return size;
    }
  }

  /// <summary>
  /// Created on first read, so a default PSize never returns null here.
  /// </summary>
  public List<Length> widthMove => _widthMove ??= new List<Length>();

  private List<Length> _widthMove;
}
