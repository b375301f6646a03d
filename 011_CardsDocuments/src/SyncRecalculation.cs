using Calteto.Repository;

namespace Cards.Documents
{
   /// <summary>
   /// Documents that were clean when a recalculation started and changed only because of it are
   /// accepted afterwards, so they do not show as unsaved edits.
   /// </summary>
   public static class SyncRecalculation
   {
      private sealed class Run
      {
         public Run(IEnumerable<IDocument> clean)
         {
            // Reference equality keeps the sets independent of any Equals override on documents.
            Clean = new HashSet<IDocument>(clean, ReferenceEqualityComparer.Instance);
            Touched = new HashSet<IDocument>(ReferenceEqualityComparer.Instance);
         }
         public HashSet<IDocument> Clean { get; }
         public HashSet<IDocument> Touched { get; }
      }
      private static int _activeCount;
      private static readonly AsyncLocal<bool> Recalculating = new();
      private static readonly object Gate = new();
      private static readonly List<Run> Active = [];
      /// <summary>
      /// Run a recalculation while keeping track of concurrent saves: documents that are clean when the run
      /// starts are remembered, and those that carry changes afterwards without having been saved during
      /// the run are accepted again.
      /// </summary>
      /// <param name="recalculate">
      /// The recalculation to run.
      /// </param>
      public static async Task RunAsync(IRepository repository, Func<Task> recalculate)
      {
         ArgumentNullException.ThrowIfNull(repository);
         ArgumentNullException.ThrowIfNull(recalculate);
         var run = new Run(repository.AllItems().Where(doc => doc != null && !doc.HasChanges()));
         lock (Gate)
         {
            Active.Add(run);
            // The count is mirrored so NoteSaveRequested can skip the lock when no run is active.
            _activeCount = Active.Count;
         }
         try
         {
            await RecalculateInScope(recalculate);
         }
         finally
         {
            lock (Gate)
            {
               Active.Remove(run);
               _activeCount = Active.Count;
            }
            // Runs after the recalculation even when it throws; documents saved by a user during
            // the run keep their changes.
            foreach (var doc in run.Clean)
            {
               if (doc.HasChanges() && !run.Touched.Contains(doc))
               {
                  doc.AcceptChanges();
                  DocumentEditBase.Remember(doc);
               }
            }
         }
      }

      private static async Task RecalculateInScope(Func<Task> recalculate)
      {
         // AsyncLocal marks only this flow and its continuations, so saves made by the
         // recalculation itself are not counted as touches.
         Recalculating.Value = true;
         await recalculate();
      }

      /// <summary>
      /// Called from DocumentEditBase for every real save: a document that was clean when a sync run started,
      /// and is saved while it runs, is marked as touched by that run.
      /// </summary>
      internal static void NoteSaveRequested(IDocument doc)
      {
         // Saves made inside a recalculating flow are ignored.
         if (Volatile.Read(ref _activeCount) == 0 || Recalculating.Value) { return; }
         lock (Gate)
         {
            foreach (var run in Active)
            {
               if (run.Clean.Contains(doc)) { run.Touched.Add(doc); }
            }
         }
      }
   }
}
