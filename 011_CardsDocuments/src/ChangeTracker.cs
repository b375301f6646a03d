/*
 * Keeps a document's change records both as a live stream and as a bound read-only list. Add
 * pushes each change to stream subscribers before appending it. Clear empties the list without
 * signalling the stream.
 */
using Calteto.Repository;
using System.Collections.ObjectModel;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using DynamicData;

namespace Cards.Documents;

public class ChangeTracker
{
    public ChangeTracker()
    {
        list.Connect()
            .Bind(out _currentChanges)
            .Subscribe();
    }

    private readonly SourceList<DocumentChange> list = new();
    private ReadOnlyObservableCollection<DocumentChange>? _currentChanges;
    private readonly Subject<DocumentChange> sub = new();

    public IObservable<DocumentChange> AsObservable()
    {
        return sub.AsObservable();
    }

    public void Clear()
    {
        list.Clear();
    }

    public ReadOnlyObservableCollection<DocumentChange> CurrentChanges => _currentChanges!;

    public void Add(DocumentChange obj)
    {
        sub.OnNext(obj);
        list.Add(obj);
    }
}
