using System.Text.Json.Serialization;
using Calteto.Documents;

namespace Cards.Documents;

/// <summary>One new record per submittal status change, so the history can be built later from these without a schema change.</summary>
public class SubmittalStatusChange : SubDocument
{
  /// <summary>
  /// Before and after states of one change; from never equals to when made by ChangeStatus.
  /// </summary>
  SubmittalStatus _from;
  SubmittalStatus _to;
  /// <summary>
  /// UTC when made through ChangeStatus with no time given.
  /// </summary>
  DateTime _on;
  UserLink _by;

  [JsonConverter( typeof( JsonStringEnumConverter<SubmittalStatus> ) )]
  public SubmittalStatus from
  {
    get => _from;
    set => Set( ref _from, value );
  }

  [JsonConverter( typeof( JsonStringEnumConverter<SubmittalStatus> ) )]
  public SubmittalStatus to
  {
    get => _to;
    set => Set( ref _to, value );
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
