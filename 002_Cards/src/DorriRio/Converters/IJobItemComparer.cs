/*
 * Orders job items by comparing their GetMark values with a NaturalComparer. The non-generic
 * overload serves callers that pass plain objects, and falls back to comparing ToString text when
 * either argument is not an IJobItem.
 */
using System.Collections;
using System.Collections.Generic;
using Calteto.Tools;
using Cards.Documents;

namespace DorriRio.Converters;

public class IJobItemComparer:IComparer<IJobItem>,IComparer
{
    NaturalComparer _comparer = new NaturalComparer();
    public int Compare(IJobItem? x, IJobItem? y)
    {
        return _comparer.Compare(x.GetMark(), y.GetMark());
    }

    public int Compare(object? x, object? y)
    {
        if (x is IJobItem xji && y is IJobItem yji)
        {
            // Both arguments are job items, so the comparison goes through their marks.
            return Compare(xji,yji);
        }
        else
        {
            return _comparer.Compare(x!.ToString(), y!.ToString());
        }
    }
}
