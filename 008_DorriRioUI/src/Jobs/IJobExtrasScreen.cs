using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Cards.Documents;
using Calteto.Repository;

namespace Dorririo.UI.Jobs;

/// <summary>
/// Presentation commands for the shell Extras surface — document loading stays in the VM.
/// </summary>
public interface IJobExtrasScreen : INotifyPropertyChanged
{
    /// <summary>
    /// Live extras <i>collection</i> — shared with the grid. Never reassigned.
    /// </summary>
    DocumentSet<jobExtra> Extras { get; }

    /// <summary>
    /// Row targeted by DeleteJobExtra, CreateBidFromExtra and similar commands.
    /// </summary>
    jobExtra SelectedExtra { get; set; }

    bool HideNoCostExtras { get; }

    bool CanCreate { get; }

    IEnumerable<UserLink> UserLinks { get; }

    void NewJobExtra();

    void DeleteJobExtra();

    void CreateBidFromExtra();

    void ToggleNoCostExtras();

    /// <summary>Synchronous extra-price hook (e.g. grid/binding edits).</summary>
    void LoadBidPrices(IJobExtra extra);

    /// <summary>
    /// Awaitable form of LoadBidPrices for callers that must see prices before going on.
    /// </summary>
    Task LoadBidPricesAsync(IJobExtra extra);

    /// <summary>
    /// Returns a bid's prices without applying them to an extra.
    /// </summary>
    Task<IReadOnlyList<bidPrice>> PreviewBidPricesAsync(string bidNo);

    /// <summary>Fire and forget — completes later without blocking the caller.</summary>
    void UpdateEstimator(IJobExtra extra);

    /// <summary>
    /// Awaitable form of UpdateEstimator for callers that need it finished.
    /// </summary>
    Task UpdateEstimatorAsync(IJobExtra extra);

    /// <summary>Fire and forget — completes later without blocking the caller.</summary>
    void RecalcJob();

    /// <summary>
    /// Awaitable form of RecalcJob for callers that need totals settled first.
    /// </summary>
    Task RecalcJobAsync();

    /// <summary>
    /// Computes the percent a status would give without changing the extra.
    /// </summary>
    decimal PreviewStatusPercent(IJobExtra extra, JobStatus? status);

    /// <summary>
    /// Called after a grid commit so the screen can react to the named property.
    /// </summary>
    void NotifyExtraPropertyCommitted(IJobExtra extra, string property);

    Task OpenBid(IJobExtra extra);

    Task RecalcJobExtraAsync(IJobExtra extra, jobExtraPrice price);
}
