/*
 * Models one stock bar: its length, the kerf lost between adjacent parts, and the part lengths cut
 * from it, along with the derived used length and leftover. Reserve flags the bar and returns a
 * StockReserve that stages changes against it. Column is a separate, fixed pair of a length and a
 * parts array.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Calteto.Nesting
{
    public class Stock : IStock
    {
        private List<int> _parts;

        public Stock()
        {
            _parts = new List<int>();
        }

        public int kerf { get; set; }
        public int length { get; set; }
        public List<int> Parts { get { return _parts; } }
        public int PartsTotalLength
        {
            get
            {
                // Kerf is counted only between neighbouring parts. For example, parts 40 and 30
                // with kerf 2 give 72, a single part gives its own length, and no parts give 0.
                if (Parts.Count > 0) return Parts.Sum() + ((Parts.Count - 1) * kerf);
                return 0;
            }
        }
        public int Remnant { get { return length - PartsTotalLength; } }
        public bool Nested { get { return Parts.Count > 0; } }
        public int PartCount { get { return _parts.Count; } }
        public bool Reserved { get; private set; }
        public void ClearReserve() { Reserved = false; }

        /// <summary>
        /// Marks the bar so that reservation searches skip it; the flag stays set until
        /// ClearReserve is called.
        /// </summary>
        public StockReserve Reserve()
        {
            Reserved = true;
            return new StockReserve(this);
        }

        /// <summary>
        /// Copies the parts into the new bar's own list, so changes to the copy do not reach this
        /// bar; Reserved is not carried over.
        /// </summary>
        public Stock Copy()
        {
            Stock s = new Stock();
            s.kerf = kerf;
            s.length = length;
            foreach (var i in Parts) s.AddPart(i);
            return s;
        }

        public void ClearParts()
        {
            _parts.Clear();
        }

        public void AddPart(int part)
        {
            // No length check is made here; checking the fit is left to the caller.
            _parts.Add(part);
        }

        public bool TryRemovePart(int part)
        {
            return _parts.Remove(part);
        }

        public void AddParts(IEnumerable<int> parts)
        {
            _parts.AddRange(parts);
        }

        public override int GetHashCode()
        {
            // The hash is built from the length and the parts sorted longest first, so bars with
            // the same length and the same parts in any order hash alike.
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Length = {0}", length);
            sb.AppendLine();
            string[] parts = Parts.OrderByDescending(p => p).Select(p => p.ToString()).ToArray();
            sb.AppendFormat("Parts = {0}", string.Join(", ", parts));
            sb.AppendLine();

            return sb.ToString();
        }
    }

    public class Column
    {
        private readonly int _length;
        private readonly int[] _parts;

        public Column(int length, int[] parts)
        {
            _length = length;
            // Keeps the caller's array itself, so later changes to that array show through Parts.
            _parts = parts;
        }

        public int length { get { return _length; } }
        public int[] Parts { get { return _parts; } }
    }
}
