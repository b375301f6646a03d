/*
 * Document change tracking: live change stream, current snapshot, change check, acceptance, and
 * switches to disable or enable tracking.
 */
using System;
using System.Collections.Generic;

namespace Calteto.Repository
{
    public interface IDocumentChangeTracker
    {
        IObservable<DocumentChange> Changes();
        IEnumerable<DocumentChange> CurrentChanges();
        bool HasChanges();
        void AcceptChanges();
        void DisableTracking();
        void EnableTracking();
    }
}
