/*
 * Records one change made to a document so that it can be undone. A plain change is undone by
 * writing the old property value back. A collection change is undone by reversing an add or a
 * remove on a list-valued property.
 */
using System.ComponentModel;
using Calteto.Tools;

namespace Calteto.Repository;

public class DocumentChange(
    IDocument doc,
    string property,
    object oldvalue,
    object newvalue,
    DocumentChangeAction action,
    int index)
{
    protected readonly DocumentChangeAction dp = action;
    protected readonly IDocument doc = doc;
    protected readonly int index = index; // if in a collection, this is the item index
    protected readonly string property = property;
    protected readonly object oldvalue = oldvalue;
    protected readonly object newvalue = newvalue;

    /// <summary>
    /// Shorthand for a plain property change, with index 0.
    /// </summary>
    public DocumentChange(IDocument doc, string property, object oldvalue, object newvalue) : this(doc, property,
        oldvalue, newvalue, DocumentChangeAction.Property, 0)
    { }
    public string Property => property;
    public IDocument Document => doc;
    public DocumentChangeAction Action => dp;
    public int Index => index;
    public bool Undone { get; protected set; }



    /// <summary>
    /// Undone is set only when TrySetProperty reports success, and that result is returned.
    /// </summary>
    public virtual bool Undo()
    {
        var changed = doc.TrySetProperty(property, oldvalue);
        if (changed)
            Undone = true;
        return changed;

    }
}

public class CollectionChange : DocumentChange
{
    private CollectionChangeAction action;

    /// <summary>
    /// The added or removed value is kept as newvalue, and oldvalue is always null.
    /// </summary>
    public CollectionChange(IDocument doc, string property, object value, CollectionChangeAction action) : base(doc, property, null, value)
    {
        this.action = action;
    }

    public override bool Undo()
    {
        if (property is null)
            return false;

        // A missing property name or a property that is not an IList makes Undo return false.
        if(doc.GetProperty(property) is System.Collections.IList list)
        {
            switch (action)
            {
                case CollectionChangeAction.Add:
                    // An add is undone by removing the value and a remove by adding it back. A
                    // null value or any other action returns false and leaves Undone unchanged.
                    if (newvalue != null)
                    {
                        var removed = list.TryRemove(newvalue);
                        if (removed)
                            Undone = true;
                        return removed;
                    }
                    break;

                case CollectionChangeAction.Remove:
                    if (newvalue != null)
                    {
                        var added = list.TryAdd(newvalue);
                        if (added)
                            Undone = true;
                        return added;
                    }
                    break;
            }
        }
        return false;
    }
}
