/*
 * Extension methods that rebuild a job's derived figures from its related documents.
 * RecalcJobPrice loads the extras, billings, schedule of values and finalized change orders once.
 * It then refreshes the latest billing and status notes, recalculates the job, and passes the
 * loaded lists to the summary, percent-complete and change-order steps before renumbering the
 * schedule of values. The jobVM overloads just forward the view model's document and locator. For
 * bids, ConvertStatusHistoryNotes turns in-memory status history entries into stored status notes,
 * matched by Id.
 */
using Cards.Documents;
using Cards.Reports;
using Cards.Services;
using DorriRio.Services;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Jobs;

public static class JobExtraExtensions
{
    public static void RecalcJobPrice(this jobVM j)
    {
        j.doc.RecalcJobPrice(j.Locator);
    }
    public static void RecalcJobPrice(this IJob j, ILocator loc)
    {
        // These lists are loaded up front and handed to the summary and change-order steps below.
        var exes = jobEX.Extras(j, loc).ToList();
        var billings = jobEX.Billings(j, loc).ToList();
        var sovs = sovEX.ScheduleOfValues(j, loc);
        var changeorders = jobEX.ChangeOrders(j, loc).FinalizeList();

        j.UpdateLatestNotes(loc);
        j.Recalculate(loc);
        jobEX.RecalcJobSummaries(j, exes, billings, sovs, loc);
        jobEX.RefreshPercentComplete(j, loc);
        jobEX.RefreshChangeOrderAmount(j, changeorders, exes);

        // Numbering comes last, after the summaries have used the schedule of values.
        sovs.SortSOV();
    }
    public static void UpdateLatestNotes(this jobVM j)
    {
        j.doc.UpdateLatestNotes(j.Locator);
    }
    public static void UpdateLatestNotes(this IJob j, ILocator loc)
    {
        j.RefreshLatestBillingNote(JobNoteEX.LatestBillingNote(j, loc));
        j.RefreshLatestStatusNote(JobNoteEX.LatestStatusNote(j, loc));
    }
    public static void UpdateLatestNotes(this IBid j, ILocator loc)
    {
        j.RefreshLatestStatusNote(BidNoteEX.LatestStatusNote(j, loc));
    }
    public static void ConvertStatusHistoryNotes(this IBid j, ILocator loc)
    {
        // Iterates a ToList copy because the loop removes entries from StatusNoteHistory, both
        // directly and through CreateNote.
        foreach (History<string> note in j.StatusNoteHistory.ToList())
        {
            if (j.NoMatchingNote(note, loc))
            {
                j.CreateNote(note, loc);
            }
            else
            {
                // A stored note with this Id already exists, so the history entry is just dropped.
                j.StatusNoteHistory.Remove(note);
            }
        }
    }
    public static bool NoMatchingNote(this IBid b, History<string> note, ILocator loc)
    {
        return BidNoteEX.StatusNotes(b, loc).FirstOrDefault(n => n.Id == note.Id) is null;
    }
    public static void CreateNote(this IBid b, History<string> note, ILocator loc)
    {
        // The entry leaves the history before it is stored as a note, so it is not held in both
        // places.
        b.StatusNoteHistory.SafeRemove(note);
        BidNoteEX.AddStatusNote(b, note, loc);
    }
    public static void SortSOV(this DocumentSet<jobSOV> vals)
    {
        // Names are ordered with NaturalComparer, and each item's sortNumber becomes its 0-based
        // position; three entries get 0, 1 and 2.
        NaturalComparer nc = new NaturalComparer();
        var items = vals.OrderBy(f => f.SOVName, nc).ToList();
        for (var i = 0; i < items.Count; i++)
        {
            items[i].sortNumber = i;
        }
    }
}
