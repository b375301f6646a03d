/*
 * Stores notes attached to a bid and adds status notes to it. AddStatusNote skips a note equal to
 * the newest status note. Otherwise it creates a STATUS bidNote, stores it through the bid and
 * raises a change for LatestStatusNote so that views read it again. LatestStatusNote takes the
 * note with the latest createdOn from the cached STATUS notes.
 */
using System;


using System.Linq;


using Calteto.Repository;



namespace Cards.Documents {
	[CardsAuth("Bids")]
	[SyncGroup("Bids")]
	[SyncGroup("Bids","bidId")]
	public class bidNote:TDocument {
		String _note;
		NoteType _noteType;
		String _bidId;


		public String bidId {
			get { return _bidId; }
			set { Set(ref _bidId, value, nameof(bidId)); }
		}

		public String Notes {
			get { return _note; }
			set { Set(ref _note, value, nameof(Notes)); }
		}
		public NoteType NoteType {
			get { return _noteType; }
			set { Set(ref _noteType, value, nameof(NoteType)); }
		}
	}
	public static class BidNoteEX {
		public static String LatestStatusNote(this IBid j, ILocator loc) => j.StatusNotes(loc).OrderByDescending(n => n.createdOn).FirstOrDefault()?.Notes;
		public static void AddStatusNote(this IBid b, String note, ILocator loc) {
			if (b.LatestStatusNote(loc) == note) return;
			var n = new bidNote();
			n.SetAsNew();
			n.bidId = b.Id;
			n.Notes = note;
			n.NoteType = NoteType.STATUS;
			b.StoreNew(n, loc);
			b.RaisePropertiesChanged(nameof(LatestStatusNote));//to refresh from new notes
		}
		public static void AddStatusNote(this IBid b, History<string> note, ILocator loc) {
			if (b.LatestStatusNote(loc) == note.status) return;
			var n = new bidNote();
			n.SetAsNew();
			// The new note's Id is written back to the history entry, which links the two.
			note.Id = n.Id;
			n.bidId = b.Id;
			// Creation time and author are copied from the history entry after SetAsNew has run.
			n.createdOn = note.date;
			n.Notes = note.status;
			n.createdBy = note.user;
			n.createdById = note.userId;
			n.NoteType = NoteType.STATUS;
			b.StoreNew(n,loc);
			b.RaisePropertiesChanged(nameof(LatestStatusNote));//to refresh from new notes
		}

		public static DocumentSet<bidNote> StatusNotes(this IBid j, ILocator loc) =>
			j.CacheQuery((bidNote n) => n.bidId == j.Id && n.NoteType == NoteType.STATUS, loc);
	}
}
