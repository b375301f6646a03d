/*
 * Stores notes tied to a job by jobId, each typed STATUS or BILLING. The extension methods query
 * cached notes by job and type and read the newest by createdOn. They add a new note only when its
 * text differs from the latest note of the same type, and then raise a change for the matching
 * Latest property.
 */
using System.Linq;
using Calteto.Repository;

namespace Cards.Documents
{
    [SyncGroup("Jobs", true)]
    [SyncGroup("JobInfo", "jobId", true)]
    public class jobNote : TDocument
    {
        private string _jobId;

        private string _note;
        private NoteType _noteType;


        public string jobId
        {
            get => _jobId;
            set => Set(ref _jobId, value);
        }

        public string Notes
        {
            get => _note;
            set => Set(ref _note, value);
        }

        public NoteType NoteType
        {
            get => _noteType;
            set => Set(ref _noteType, value);
        }
    }

    
    public static class JobNoteEX
    {
        public static string LatestStatusNote(this IJob j, ILocator loc)
        {
            // Returns null when the job has no status notes.
            return j.StatusNotes(loc).OrderByDescending(n => n.createdOn).FirstOrDefault()?.Notes;
        }

        public static string LatestBillingNote(this IJob j, ILocator loc)
        {
            return j.BillingNotes(loc).OrderByDescending(n => n.createdOn).FirstOrDefault()?.Notes;
        }

        public static void AddStatusNote(this IJob j, string note, ILocator loc)
        {
            // Exact string comparison: a note identical to the current latest is not stored again,
            // while a case change counts as new.
            if (j.LatestStatusNote(loc) == note) { return; }

            var n = new jobNote();
            n.SetAsNew();
            n.jobId = j.Id;
            n.Notes = note;
            n.NoteType = NoteType.STATUS;
            j.StoreNew(n, loc);
            // Raises the change by name so that anything bound to LatestStatusNote reads the new
            // value.
            j.RaisePropertiesChanged("LatestStatusNote");
        }

        public static void AddBillingNote(this IJob j, string note, ILocator loc)
        {
            if (j.LatestBillingNote(loc) == note) { return; }

            var n = new jobNote();
            n.SetAsNew();
            n.jobId = j.Id;
            n.Notes = note;
            n.NoteType = NoteType.BILLING;
            j.StoreNew(n, loc);
            j.RaisePropertiesChanged("LatestBillingNote");
        }

        public static DocumentSet<jobNote> StatusNotes(this IJob j, ILocator loc)
        {
            // Filters the cache by job and type, so a note with any other NoteType appears in
            // neither list.
            return loc.CacheQuery<jobNote>(n => n.jobId == j.Id && n.NoteType == NoteType.STATUS);
        }

        public static DocumentSet<jobNote> BillingNotes(this IJob j, ILocator loc)
        {
            return loc.CacheQuery<jobNote>(n => n.jobId == j.Id && n.NoteType == NoteType.BILLING);
        }
    }
}
