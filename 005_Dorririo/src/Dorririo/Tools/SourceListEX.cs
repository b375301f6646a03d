/*
 * DynamicData SourceList extensions that add an item only if it is absent and remove it only if it
 * is present, checked with Contains on the current items.
 */
using DynamicData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorriRio.Tools;
public static class SourceListEX
{
    public static void SafeAdd<T>(this SourceList<T> list, T item)
    {
        if (list.Items.Contains(item)) return;
        list.Add(item);
    }
    public static void SafeRemove<T>(this SourceList<T> list, T item)
    {
        if (list.Items.Contains(item)) list.Remove(item);
    }
}
