/*
 * Normalizes a typed size string against the material type's size definition. ProcessSize first
 * rewrites XS and XXS to ~4 and ~8 so their X is not read as a separator. It then splits the text
 * on x, X or * and picks the definition alternative whose segment count matches or comes nearest.
 * Each word is formatted by its definition code, as inch text, a decimal or upper case, or is
 * moved into the PSize width and length moves. The private helpers decide where digits meet
 * letters and when a whole number joins a fraction.
 */
using System.Text;
using Calteto.Tools;

namespace Cards.Documents;

public static class mtypeExtentions
{
  public const char BY = 'x';
  public const char SPACE = ' ';
  /// <summary>
  /// Markers that XS and XXS are rewritten to while the size is split on x; they are turned back
  /// into XS and XXS for words that are not lengths.
  /// </summary>
  public const string squig4 = "~4";
  public const string squig8 = "~8";
  public const string XS = "XS";
  public const string XXS = "XXS";
  private const string D = "D";
  private const string H = "H";
  private const string L = "L";
  private const string LB = "#";
  private const string LMOVE = "L^";
  private const string LSTAR = "L*";
  private const string M = "M";
  private const char OR = '|';
  private const string R = "R";
  private const string T = "T";
  private const char TEMP = '~';
  private const char TEXT = '\'';
  private const string TSTAR = "T*";
  private const string W = "W";
  private const string WMOVE = "W^";
  private const string WSTAR = "W*";
  private const string splitRegex = "(?!<\\D)\\s*[x|X]\\s*(?!\\D)";

  private static Dictionary<string, mtype> _mtypes = new Dictionary<string, mtype>();

  public static PSize ProcessSize(this mtype type, string size)
  {
    var result = new PSize { size = string.Empty };
    if (string.IsNullOrWhiteSpace(size)) return result;

    int position;
    // XXS is rewritten before XS because the XS search would also find the XS inside XXS. Example:
    // W8XXS has XXS at index 2, inserting ~8 gives W8~8XXS, and removing three characters from
    // index 4 leaves W8~8. A match at index 0 is not rewritten, since the loop needs a position
    // above zero.
    while ((position = size.IndexOf(XXS, StringComparison.CurrentCultureIgnoreCase)) > 0)
    {
      size = size.Insert(position, squig8);
      size = size.Remove(position + 2, 3);
    }
    while ((position = size.IndexOf(XS, StringComparison.CurrentCultureIgnoreCase)) > 0)
    {
      size = size.Insert(position, squig4);
      size = size.Remove(position + 2, 2);
    }

    if (type is null || type.sizeDef == null)
    {
      result.size = size;
      return result;
    }

    // Alternatives in sizeDef are separated by |, the segments within one by x, and the codes
    // within a segment by spaces.
    var definitions = type.sizeDef.Split(OR);
    var tokens = size.Split(BY, 'X', '*');
    var tokenCount = tokens.Length;

    string[] match = null;
    string[] closest = null;
    var closestCount = 0;
    // Alternatives are tried from fewest segments up. An exact segment count sets match. Otherwise
    // closest keeps the first alternative at the smallest distance, because only a strictly
    // smaller distance replaces it: three tokens against alternatives of two and four segments
    // keeps the two-segment one.
    foreach (var definition in definitions.OrderBy(t => t.Split(BY).Length))
    {
      var defParts = definition.Split(BY);
      if (defParts.Length == tokenCount) match = defParts;
      if (closestCount == 0 || Math.Abs(tokenCount - defParts.Length) < Math.Abs(tokenCount - closestCount))
      {
        closestCount = defParts.Length;
        closest = defParts;
      }
    }
    match ??= closest;

    var sb = new StringBuilder();
    for (var segment = 0; segment < tokenCount; segment++)
    {
      var original = tokens[segment].Split(SPACE);
      // CheckInsertSpace splits digit runs from letters. original keeps the unsplit words for the
      // fallbacks below.
      tokens[segment] = CheckInsertSpace(tokens[segment]);
      var words = tokens[segment].Split(SPACE);
      // A segment beyond the chosen alternative is treated as a single M code.
      var defs = match != null && match.Length > segment ? match[segment].Split(SPACE) : new[] { M };

      if (defs.Length < words.Length)
      {
        // With more words than codes, the unsplit words are used if their count fits. Otherwise
        // every word from the last code onward is joined into the last slot, with a dash between a
        // whole number and a fraction, so one code with words 1 and 1/2 gives 1-1/2.
        if (original.Length == defs.Length)
        {
          words = original;
        }
        else
        {
          var merged = new string[defs.Length];
          string previous = null;
          for (var i = 0; i < words.Length; i++)
          {
            if (i >= defs.Length - 1)
            {
              if (words[i].Length == 0) continue;
              if (IsWholeNumber(previous) && IsFraction(words[i])) merged[defs.Length - 1] += "-";
              merged[defs.Length - 1] += words[i];
              previous = words[i];
            }
            else
            {
              merged[i] = words[i];
            }
          }
          words = merged;
        }
      }
      else if (defs.Length > words.Length)
      {
        words = original;
      }

      var part = new StringBuilder();
      var defIndex = 0;
      // defIndex moves only for words that reach the end of the loop, so empty words and words
      // diverted to excessInfo or lengthMove use up no code.
      for (var i = 0; i < words.Length; i++)
      {
        string suffix = null;
        if (words[i].Length == 0) continue;

        // Words past the last code: a Length becomes inch text, or in the last segment becomes
        // lengthMove and leaves the text; anything else goes to excessInfo with a leading space.
        if (defIndex >= defs.Length)
        {
          if (Length.TryParse(words[i], out var extra, false))
          {
            words[i] = extra.ToInches;
            if (segment == tokenCount - 1)
            {
              result.lengthMove = extra;
              continue;
            }
          }
          else
          {
            result.excessInfo = result.excessInfo + " " + words[i];
            continue;
          }
        }
        else if (Length.TryParse(words[i], out var length, false))
        {
          // A code may carry a suffix after an apostrophe. The suffix is cut off for the switch
          // and appended after the formatted word. defs is split anew for each segment, so this
          // edit affects only the current one.
          if (defs[defIndex].Contains(TEXT))
          {
            suffix = defs[defIndex].Substring(defs[defIndex].IndexOf(TEXT) + 1);
            defs[defIndex] = defs[defIndex].Substring(0, defs[defIndex].IndexOf(TEXT));
          }

          switch (defs[defIndex])
          {
            case D:
              words[i] = length.ToInchString(true);
              break;
            case H:
            case L:
            case R:
            case T:
            case W:
              words[i] = length.ToInchString();
              break;
            case TSTAR:
            case LB:
            {
              // Values of one and above get up to five decimals, so 1.5 stays 1.5. Values below
              // one get at least three, so 0.25 becomes .250. A fraction with numerator 3 and
              // denominator 8 gives .375, and a zero denominator gives .000.
              if (double.TryParse(words[i], out var number))
              {
                words[i] = number >= 1d ? number.ToString("##.#####") : number.ToString("##.000##");
              }
              else if (Fraction.TryParse(words[i], out var fraction))
              {
                double numerator = fraction.Numerator;
                double denominator = fraction.Denominator;
                number = denominator == 0d ? 0d : numerator / denominator;
                words[i] = number >= 1d ? number.ToString("##.#####") : number.ToString("##.000##");
              }
              else
              {
                words[i] = string.Empty;
              }
              break;
            }
            case LSTAR:
            case WSTAR:
              words[i] = string.Empty;
              break;
            // W^ and L^ words leave the text and are kept as the PSize width and length moves
            // instead.
            case WMOVE:
              words[i] = string.Empty;
              result.widthMove.Add(length);
              break;
            case LMOVE:
              words[i] = string.Empty;
              result.lengthMove = length;
              break;
            case M:
              words[i] = words[i].ToUpper();
              break;
            default:
              words[i] = string.Empty;
              break;
          }
        }
        else
        {
          // Words that are not lengths get XS and XXS back in place of the markers.
          words[i] = words[i].Replace(squig4, XS);
          words[i] = words[i].Replace(squig8, XXS);
          words[i] = words[i].TrimNull();
        }

        // A word emptied by its code is not written, but it still consumes its code below.
        if (!string.IsNullOrEmpty(words[i]))
        {
          if (i > 0) part.Append(SPACE);
          part.Append(words[i]);
          if (suffix != null) part.Append(suffix);
        }
        defIndex++;
      }

      var text = part.ToString();
      // A segment that formats to nothing is dropped along with its x separator.
      if (!string.IsNullOrEmpty(text))
      {
        if (segment > 0) sb.Append(BY);
        sb.Append(text);
      }
    }

    result.size = sb.ToString();
    return result;
  }

  public static string AsString(this mtype type)
  {
    // Null when the type or its aliases are null, or when there are no aliases.
    return type?.Aliases?.FirstOrDefault();
  }

  private static bool IsWholeNumber(string token)
  {
    // Digits only, e.g. 12; null or empty gives false.
    return !string.IsNullOrEmpty(token) && token.All(char.IsDigit);
  }

  private static bool IsFraction(string token)
  {
    var slash = token?.IndexOf('/') ?? -1;
    // One inner slash with digits on both sides, e.g. 3/8; /8, 3/ and 1/2/3 give false.
    return slash > 0 && slash < token.Length - 1 && token.Remove(slash, 1).All(char.IsDigit);
  }

  /// <summary>
  /// Adds a space where a run of digits, dots, slashes and dashes meets other characters, and drops
  /// double quotes: HSS4 becomes HSS 4, 12.5" becomes 12.5, and 1-1/2 stays whole.
  /// </summary>
  private static string CheckInsertSpace(string p)
  {
    if (string.IsNullOrEmpty(p)) return string.Empty;

    var first = true;
    var inNumber = false;
    var sb = new StringBuilder();
    foreach (var c in p)
    {
      if (char.IsDigit(c) || c == '.' || c == '/' || c == '-')
      {
        if (!inNumber && !first) sb.Append(SPACE);
        inNumber = true;
        sb.Append(c);
      }
      else if (c != '"')
      {
        if (inNumber && !first) sb.Append(SPACE);
        inNumber = false;
        sb.Append(c);
      }
      first = false;
    }
    return sb.ToString();
  }
}
