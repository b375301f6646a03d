/*
 * Wraps one slot of a list by index. Reading an out-of-range index gives null, while writes go
 * straight to the list.
 */
using System.Collections;

namespace Calteto.UI.Tools;
public class ValueItem
{
    private IList items;
    private int _index;

    public ValueItem(IList list, int index)
    {
        items = list;
        _index = index;
    }

    public int index => _index;
    public object? Value 
    { 
        get => 
            (index >= 0 && items.Count > index) ? 
            items[index] 
            : null;
        set => items[index] = value;
    }
}
