/*
 * Holds a list helper that replaces an item with the same id in place or appends it. It also holds
 * a base class for savable screens whose TrySave reports failure as false.
 */
using Cards.Micro;
using Calteto.Repository;

namespace DorriRio;

public static class ViewModelExtensions
{
    /// <summary>
    /// Ids are compared with object.Equals, so boxed value ids match by value. For ids 1, 2, 3 and
    /// a new item with id 2, the new item takes index 1 and the count stays 3.
    /// </summary>
    public static void AddOrReplace<T>(this IList<T> items, T itemToAdd, Func<T, object> getId)
    {
        var id = getId(itemToAdd);
        for (var i = 0; i < items.Count; i++)
        {
            var x = items[i];
            var xId = getId(x);
            if (Equals(xId, id))
            {
                items.RemoveAt(i);
                items.Insert(i, itemToAdd);
                return;
            }
        }
        items.Add(itemToAdd);
    }
}

public abstract class ViewModelSaveBase : ScreenViewModel, ISave
{
    private bool _askToSave = true;

    protected ViewModelSaveBase(ILocator loc) : base(loc)
    {
    }

    public abstract Task Save();

    Task<bool> ISave.TrySave() => TrySave();

    public virtual bool NeedsSaving => false;

    protected async Task<bool> TrySave()
    {
        try
        {
            await Save();
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// If this is true, we will ask to save before closing this document
    /// </summary>
    public bool AskToSave
    {
        get { return _askToSave; }
        set { Set(ref _askToSave, value); }
    }
}
