/*
 * Models one stock piece of fixed length and the parts cut from it. Parts are kept as (quan,
 * length) entries, which may be merged by length. The grouped flag records whether _items is known
 * to be merged: the mutators clear it, and the private GroupParts merges again lazily, overwriting
 * _items. Planning helpers count how many copies of the column the parts and stock on hand allow.
 * BetterColumn fills the remnant or swaps parts to build a fuller new column. ToJson produces the
 * text used by ToString and GetHashCode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Calteto.Nesting;

public class NestColumn : IComparable
{
    private readonly double _length;
    private List<NestPart> _items;
    /// <summary>
    /// This is true only after ReGroupParts runs. AddPart, AddItems and the Parts setter reset it,
    /// so the next GroupParts call merges again.
    /// </summary>
    private bool grouped;

    public double length { get { return _length; } }

    public NestColumn(double length)
    {
        _length = length;
        _items = new List<NestPart>();
    }
    public NestColumn(NestColumn col, NestPart add)
    {
        _length = col.length;
        // Copies the source's entries into a new list and appends add unmerged, so the source
        // column's list is untouched.
        _items = col._items.Concat(new[] { add }).ToList();
    }
    public NestColumn(double length, IEnumerable<NestPart> parts)
    {
        _length = length;
        // The parts are merged here, but grouped stays false, so the first GroupParts call merges
        // them again.
        _items = parts.GroupParts().ToList();
    }
    public NestColumn(double length, NestPart part) : this(length, new NestPart[] { part })
    {

    }
    public void AddPart(double partToAdd)
    {
        var np = new NestPart() { quan = 1, length = partToAdd };
        AddPart(np);
        // Unlike AddPart(NestPart), this overload merges at once, so the single new piece joins
        // any entry of the same length.
        ReGroupParts();
    }
    public int CompareTo(object obj)
    {
        // Anything that is not a NestColumn, including null, sorts before this column.
        if (!(obj is NestColumn clmn))
        {
            return -1;
        }

        return MaxCompare.CompareTo(clmn.MaxCompare);
    }
    /// <summary>
    /// ItemTotalLength equals used, and rem is length minus used, so this value is 2×used − length.
    /// A 10-long column with 7 used gives 4, so fuller columns sort later.
    /// </summary>
    double MaxCompare => ItemTotalLength - rem;
    public int ItemCount => _items.Count;
    public int AvailableQuatityOf(double length)
    {
        return Parts.Where(t => t.length == length).Sum(t => t.quan);
    }
    public virtual int PartCount { get => Parts.Sum(n => n.quan); }
    public double ItemTotalLength => Parts.Sum(p => p.length * p.quan);
    public Dictionary<double, NestPart> ItemsByLength => GroupParts().ToDictionary(p => p.length);
    /// <summary>
    /// The number of copies of this column that can be cut is capped by both the parts on hand and
    /// the stock pieces of this column's length.
    /// </summary>
    public int GetMaximumToUse(IDictionary<double, NestPart> parts, IDictionary<double, NestPart> stock)
    {
        var partsQuan = GetMaximumQuantity(parts);

        var stockQuan = GetMaximumStock(stock);

        return Math.Min(partsQuan, stockQuan);
    }
    public int GetMaximumQuantity(IDictionary<double, NestPart> parts)
    {
        var d = parts;
        var thisParts = GroupParts().ToDictionary(d => d.length);

        var min = int.MaxValue;

        // Each needed length caps the copies at available ÷ needed, using integer division. For
        // example, needing 2×3.0 and 1×5.0 with 7×3.0 and 2×5.0 on hand gives min(3, 2) = 2. A
        // missing length returns 0, and a column with no parts returns int.MaxValue.
        foreach (var conflict in thisParts)
        {
            if (!d.ContainsKey(conflict.Key))
            {
                return 0;
            }
            min = Math.Min((d[conflict.Key].quan / conflict.Value.quan), min);

        }

        return min;
    }
    public int GetMaximumStock(IDictionary<double, NestPart> stock)
    {
        // Only stock keyed by exactly this column's length counts.
        if (stock.ContainsKey(length))
        {
            return stock[length].quan;
        }

        return 0;
    }
    public void Remove(IEnumerable<NestColumn> items)
    {
        // Each column becomes one piece of its own length, so N columns of a length remove N parts
        // of that length.
        foreach (var group in items.GroupBy(t => t.length).Select(g => g))
        {
            var np = new NestPart() { quan = group.Count(), length = group.Key };

            Remove(np);
        }
    }
    public void Remove(GroupedNestColumn items)
    {
        var np = new NestPart() { quan = items.quan, length = items.length };
        Remove(np);
    }
    public void Remove(NestPart item)
    {
        var length = item.length;

        var quan = item.quan;
        var partsToRemove = _items.Where(t => t.length == length);
        // Matching entries are taken smallest quantity first. ToList takes a snapshot so that
        // _items can be edited inside the loop. If fewer pieces exist than asked for, every
        // matching entry is removed and the shortfall is ignored.
        foreach (var part in partsToRemove.OrderBy(t => t.quan).ToList())
        {
            if (quan == 0)
            {
                return;
            }

            if (part.quan == quan)
            {
                _items.Remove(part);
                return;
            }

            if (part.quan > quan)
            {
                // Shrinks an entry by putting a new NestPart in its slot, without altering the old
                // object. For example, with entries of 2 and 5 pieces and 4 to remove: the 2 is
                // dropped, leaving 2 to remove, and the 5 becomes 3.
                var np = new NestPart() { quan = part.quan - quan, length = part.length };
                var index = _items.IndexOf(part);
                _items[index] = np;
                return;
            }

            if (part.quan < quan)
            {
                quan -= part.quan;
                _items.Remove(part);
            }
        }

    }
    public IEnumerable<NestPart> Parts
    {
        get => _items;
        // Setting Parts copies the sequence and marks it as unmerged.
        protected set { _items = value.ToList(); grouped = false; }
    }
    public void AddItems(IEnumerable<NestPart> items)
    {
        _items.AddRange(items);
        grouped = false;
    }
    public void AddPart(NestPart item)
    {
        _items.Add(item);
        grouped = false;
    }
    public double rem => length - used;
    public double used => Parts.Sum(p => p.quan * p.length);
    /// <summary>
    /// A full column (rem 0) gives null. A part no longer than the remnant is added to it. A longer
    /// part goes to FindReplacement, which may also return null.
    /// </summary>
    public NestColumn BetterColumn(NestPart part)
    {
        if (rem == 0)
        {
            return null;
        }

        if (rem >= part.length)
            return AddToRemnant(part);

        return FindReplacement(part);

    }
    public virtual NestColumn Clone()
    {
        return new NestColumn(length, Parts);
    }
    public NestColumn Fullfill(IEnumerable<NestPart> parts)
    {
        // Returns a copy only if the supply holds every length this column needs, in at least the
        // needed quantity; otherwise returns null. For example, needing 3×2.5 with only 2×2.5 on
        // hand fails.
        var clone = new NestColumn(length, Parts);
        var available = parts.GroupParts().ToDictionary(d => d.length);
        var needed = clone.Parts.GroupParts();
        foreach (var d in needed)
        {
            var l = d.length;
            if (available.ContainsKey(l))
            {
                if (available[l].quan < d.quan)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        return clone;
    }
    public double TotalFeetUsed()
    {
        return Parts.Sum(p => p.quan * p.length);
    }
    private NestColumn FindReplacement(NestPart part)
    {
        // Tries swapping each part group for the new part, using the remnant from before any swap.
        // It keeps the rebuilt column with the smallest remnant, and returns null if no group
        // gives a result.
        var groupedParts = Parts.GroupParts();
        var currentRem = rem;
        NestColumn best = null;
        foreach (var p in groupedParts)
        {
            var best_result = FindBestReplacement(part, p, currentRem);

            if (best_result != null)
            {
                var nCol = ReDoColumn(best_result);
                if (best == null || nCol.rem < best.rem)
                {
                    best = nCol;
                }
            }
        }
        return best;
    }
    private NestColumn ReDoColumn(BestResult res)
    {
        // With no replacement pieces, this column itself is returned. Otherwise the first entry of
        // the searched length is dropped whole. The replacement pieces and the search pieces that
        // still fit (newQuantity) are then added.
        if (res.addToColumn?.quan > 0)
        {
            var newParts = GroupParts().ToList();
            var removePart = newParts.Where(g => g.length == res.removeFromColumn.length).FirstOrDefault();
            if (removePart is not null)
            {
                newParts.Remove(removePart);
            }

            newParts.Add(res.addToColumn);
            if (res.newQuantity?.quan > 0)
            {
                newParts.Add(res.newQuantity);
            }


            return new NestColumn(length, newParts);
        }

        return this;
    }
    public static BestResult FindBestReplacement(NestPart replacement, NestPart search, double rem)
    {
        // empty is the space freed by removing every search piece, plus the current remnant. Each
        // i tries i replacement pieces, up to the count QuantityToFill gives for that space, and
        // refills the rest with search pieces.
        var empty = search.TotalLength + rem;
        var qtf = replacement.QuantityToFill(empty);
        BestResult best_result = null;
        for (int i = 1; i <= qtf; i++)
        {
            var addToColumn = new NestPart() { quan = i, length = replacement.length };
            var addToColumnLength = addToColumn.TotalLength;

            var newQuan = search.QuantityToFill(empty - addToColumnLength);
            var replacementSize = new NestPart() { quan = newQuan, length = search.length };


            var searchTotalLengthAfter = addToColumn.TotalLength + replacementSize.TotalLength;

            // && binds tighter than ||. The first candidate must hold more length than search did
            // alone, and each later one must exceed the current best's TotalLength.
            if (best_result is null && search.TotalLength < searchTotalLengthAfter ||
                best_result is not null && searchTotalLengthAfter > best_result.TotalLength)
            {
                // removeFromColumn records how many search pieces are displaced: search.quan minus
                // those refilled.
                best_result = new BestResult()
                {
                    addToColumn = addToColumn,
                    newQuantity = replacementSize,
                    removeFromColumn = new NestPart()
                    {
                        quan = search.quan - replacementSize.quan,
                        length = search.length
                    }
                };
            }
        }
        // Returns null when no count of replacement pieces beats the original search length.
        return best_result;
    }
    public IEnumerable<double> GetPartLengths()
    {
        // Uses the extension GroupParts rather than the private one, so _items is not rewritten.
        return Extentions.GroupParts(Parts).Select(p => p.length);
    }
    public IEnumerable<double> AllPartLengths()
    {
        return Parts.AsSingles().Select(p => p.length);
    }
    private NestColumn AddToRemnant(NestPart part)
    {
        // Places as many pieces as QuantityToFill reports for the remnant and passes that count to
        // part.Subtract. It then returns a new column with those pieces appended as one entry.
        var quan = part.QuantityToFill(rem);
        part.Subtract(quan);
        var npart = new NestPart() { quan = quan, length = part.length };
        return new NestColumn(length, Parts.Concat(new[] { npart }).ToList());
    }
    /// <summary>
    /// Merges _items in place on the first call after a change, then returns them.
    /// </summary>
    private IEnumerable<NestPart> GroupParts()
    {
        if (!grouped)
            ReGroupParts();
        return Parts;
    }
    private IEnumerable<double> UnGroupParts()
    {
        foreach (var p in Parts.OrderByDescending(n => n.length))
        {
            for (int i = 0; i < p.quan; i++)
            {
                yield return p.length;
            }
        }
    }
    public bool ContainsLength(double length)
    {
        return Parts.Any(p => p.length == length);
    }
    private IEnumerable<NestPart> SortedParts => Parts.OrderBy(p => p.quan).ThenBy(p => p.length);
    public void ReGroupParts()
    {
        _items = Parts.GroupParts().ToList();
        grouped = true;
    }
    /// <summary>
    /// Builds JSON-like text with unquoted keys. When expanded, it adds line breaks and four spaces
    /// per nesting level; otherwise tokens are separated by single spaces.
    /// </summary>
    public string ToJson(bool expanded = false, int quan = 0)
    {
        StringBuilder sb = new();
        int tabs = 0;
        Action addline = () =>
        {
            if (expanded)
            {
                sb.AppendLine();
            }
        };
        Action<int> addTab = (c) =>
        {
            if (expanded)
            {
                sb.Append(string.Join("", Enumerable.Repeat("    ", c).ToArray()));
            }
            else
            {
                sb.Append(" ");
            }
        };

        Action addcomma = () =>
        {
            sb.Append(", ");
            addline();
        };

        Action<string> tstl = (string str) =>
        {
            addTab(tabs);
            sb.Append(str);
            addline();
        };

        Action<string, object> twstl = (string str, object obj) =>
        {
            addTab(tabs);
            sb.AppendFormat(str, obj);
            addcomma();
        };

        Action<string, bool> comma = (string str, bool last) =>
        {
            addTab(tabs);
            sb.Append(str);
            if (!last)
            {
                addcomma();
            }
            else
            {
                addline();
            }
        };

        tstl("{");
        tabs = 1;
        // quan is written only when positive.
        if (quan > 0)
        {
            twstl("quan : {0}", quan);
        }
        twstl("length : {0}", length);

        tstl("items : ");
        tstl("[ ");
        tabs = 2;
        var items = JsonItems();
        var itemsCount = items.Count();
        var i = 0;
        // Comparing the counter against itemsCount leaves the comma off only the last item.
        foreach (var j in items)
        {
            i++;
            comma(j, i == itemsCount);
        }
        tabs = 1;
        tstl("]");
        tabs = 0;
        tstl("}");

        return sb.ToString();
    }
    public override string ToString()
    {
        return ToJson(expanded: true);
    }
    IEnumerable<string> JsonItems()
    {
        // Items are merged and sorted longest first, so the text does not depend on entry order.
        return Parts.GroupParts().OrderByDescending(j => j.length).Select(j => j.ToJson()).ToArray();
    }
    public override bool Equals(object obj)
    {
        // Columns are equal when their lengths match and their merged entries compare equal
        // pairwise, in order. Calling GroupParts here may rewrite _items on both columns.
        if (obj is NestColumn clmn)
        {
            if (clmn.length == length)
            {
                var ourGroups = GroupParts().ToList();
                var otherGroups = clmn.GroupParts().ToList();
                if (ourGroups.Count == otherGroups.Count)
                {
                    for (int i = 0; i < ourGroups.Count; i++)
                    {
                        var ours = ourGroups[i];
                        var theirs = otherGroups[i];
                        if (!ours.Equals(theirs))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
        }

        return false;
    }
    public override int GetHashCode()
    {
        // Hashes the compact ToJson text, which merges parts and sorts them by length.
        return ToJson().GetHashCode();
    }
}
