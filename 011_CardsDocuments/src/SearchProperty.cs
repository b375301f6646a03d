/*
 * A named search property that compares by the trimmed, lower-cased name and converts implicitly
 * to and from string. Changing Name also raises notices for name and normal, since both are
 * computed from the same field.
 */
using Calteto.Documents;
using Calteto.Tools;

namespace Cards.Documents;

public class SearchProperty : SubDocument, IComparable<SearchProperty>
{
  public string Name
  {
    get => _alias;
    set
    {
      if (Set(ref _alias, value))
      {
        RaisePropertyChanged(nameof(name));
        RaisePropertyChanged(nameof(normal));
      }
    }
  }

  public string name => _alias?.Trim()?.ToLower() ?? string.Empty;

  public string normal => _alias?.LettersOrDigits() ?? string.Empty;

  public int CompareTo(SearchProperty other)
  {
    // A null other compares as smaller, so this property sorts after it.
    return name.CompareTo(other?.name);
  }

  public static implicit operator SearchProperty(string val) => new SearchProperty { Name = val };

  public static implicit operator string(SearchProperty val) => val?.Name;

  private string _alias;
}
