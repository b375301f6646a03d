/*
 * Defines the contract for an SOV document: its status and status history, links to a job, bid
 * item and SOV, completion percentage and a fixed type-group tag, on top of many shared document
 * interfaces.
 */
using Calteto.Repository;

namespace Cards.Documents;

public interface ISOV : ICalculation, IFob, IJustFob, IHaveParent, IDocument, IGalvanized, ISortNumber, IJobScope, ITextScope, IHaveBidRates, IIsActive
{
    HistoryCollection<SOVStatus> StatusHistory { get; set; }
  string _typegroup => "ISOV";
  string SOVName { get; }
  string? bidItemId { get; set; }
  string jobId { get; set; }
  string? sovId { get; set; }
  SOVStatus Status { get; set; }
  bool StatusChangable { get; set; }
  decimal PercentComplete { get; set; }
}
