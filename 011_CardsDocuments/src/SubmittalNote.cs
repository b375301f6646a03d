using Calteto.Documents;

namespace Cards.Documents;

/// <summary>One chronological note on a submittal, appended new each time so the history is never edited or lost.</summary>
public class SubmittalNote : SubDocument
{
  /// <summary>
  /// Starts empty, not null.
  /// </summary>
  string _text = string.Empty;
  DateTime _on;
  UserLink _by;

  public string text
  {
    get => _text;
    set => Set( ref _text, value );
  }

  public DateTime on
  {
    get => _on;
    set => Set( ref _on, value );
  }

  public UserLink by
  {
    get => _by;
    set => Set( ref _by, value );
  }
}
