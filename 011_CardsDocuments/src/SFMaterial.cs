/*
 * Splits a material size string into a leading size and a summed width, with X and * read as the x
 * separator.
 */
using Calteto.Tools;

namespace Cards.Documents;

public struct SFMaterial
{
  public string size;
  public Length width;

  public SFMaterial(string newSize)
  {
    newSize = newSize.Replace("X", "x");
    newSize = newSize.Replace("*", "x");
    width = (Length)0;
    var parts = newSize.Split('x');
    // With no separator, the whole normalized text is the size and width stays zero; later pieces
    // that fail to parse as a Length are ignored.
    if (parts.Count() <= 1)
    {
      size = newSize;
      return;
    }

    size = parts[0];
    for (var i = 1; i <= parts.GetUpperBound(0); i++)
    {
      if (Length.TryParse(parts[i], out var extra)) width += extra;
    }
  }
}
