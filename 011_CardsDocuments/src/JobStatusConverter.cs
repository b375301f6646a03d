/*
 * Maps each old job status onto the new status of the same name.
 */
namespace Cards.Documents;

public class JobStatusConverter
{
  /// <summary>
  /// Any value outside the eight listed, such as an undefined integer cast to the enum, falls back
  /// to NEW instead of throwing.
  /// </summary>
  public JobStatus Convert( OldJobStatus s )
    => s switch
    {
        OldJobStatus.HOLD      => JobStatus.HOLD,
        OldJobStatus.DETAIL    => JobStatus.DETAIL,
        OldJobStatus.COMPLETED => JobStatus.COMPLETED,
        OldJobStatus.APPROVAL  => JobStatus.APPROVAL,
        OldJobStatus.FABRICATE => JobStatus.FABRICATE,
        OldJobStatus.CANCELED  => JobStatus.CANCELED,
        OldJobStatus.NEW       => JobStatus.NEW,
        OldJobStatus.FIELD     => JobStatus.FIELD,
        _                      => JobStatus.NEW,
    };
}
