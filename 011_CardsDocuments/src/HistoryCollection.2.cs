/*
 * Keeps a dated log of status values of type T on a parent document, and adds an entry only when
 * the value differs from the latest one. SetParentDoc can also subscribe to a named property of
 * the parent, so that each later change to it is logged through AddNew. Previous and Next find the
 * status in force up to or after a given day.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Calteto.Repository;

namespace Cards.Documents;

public class HistoryCollection<T> : ObservableDocumentCollection<History<T>>
{
    private PropertyChangedEventHandler? _watchHandler;

    public HistoryCollection(IDocument doc, string prop) : base(doc, prop)
    {
    }

    public HistoryCollection(IDocument doc, string prop, string watchProperty) : this(doc, prop)
    {
        SetParentDoc(doc, prop, watchProperty);
    }

    /// <summary>
    /// Unhooks the handler from the previous parent first, so re-binding never leaves an old
    /// document feeding this log.
    /// </summary>
    public override void SetParentDoc(IDocument doc, [CallerMemberName] string? prop = null,
        string? watchProp = null)
    {
        if (_parentDoc != null && _watchHandler != null)
            _parentDoc.PropertyChanged -= _watchHandler;
        base.SetParentDoc(doc, prop, watchProp);
        _watchHandler = null;
        // Subscribes only when a watch property is given and the document returns it.
        if (watchProp != null && doc.Property(watchProp) != null)
        {
            _watchHandler = PropertyChanged;
            doc.PropertyChanged += _watchHandler;
        }
        return;

        void PropertyChanged(object? s, PropertyChangedEventArgs e)
        {
            // Changes made while the document is loading, and values that are not a T, are
            // ignored.
            if (doc.IsLoaded() && e.PropertyName == watchProp)
                if (doc.GetProperty(watchProp) is T p)
                    AddNew(p);
        }
    }

    public void AddNew(T item, int quan = 1)
    {
        var user = this.GetUser();
        AddNew(item, quan, user);
    }

    public void AddNew(T item, user u)
    {
        AddNew(item, 1, u);
    }

    public void AddNew(T item, int quan, user? u)
    {
        bool AddItem(T item, int quan, user? u)
        {
            var h = new History<T>
            {
                date = AutoLocator.SystemDate,
                quan = quan,
                status = item,
                user = u?.Email,
                userId = u?.Id
            };
            Add(h);
            return true;
        }

        if (Count == 0)
        {
            AddItem(item, quan, u);
        }
        else
        {
            var last = this.LastOrDefault();
            // Quantity is not compared, so the same status with a different quantity is dropped.
            if (last != null && !EqualityComparer<T>.Default.Equals(item, last.status)) // cleans up multiple entries
                AddItem(item, quan, u);
        }
    }

    public T? Previous(DateTime date)
    {
        // Includes the whole given day: for 15:30 on some day, endDate is midnight at the start of
        // the next day. Previous returns the latest entry up to that midnight, Next returns the
        // first entry after it, and both return default when none matches.
        var endDate = date.AddDays(1).Date;
        var s = this
            .Where(p => p.date <= endDate)
            .OrderByDescending(p => p.date)
            .FirstOrDefault();
        return s == null ? default : s.status;
    }

    public T? Next(DateTime date)
    {
        var endDate = date.AddDays(1).Date;
        var s = this
            .Where(p => p.date > endDate)
            .OrderBy(p => p.date)
            .FirstOrDefault();
        return s == null ? default : s.status;
    }
}
