/*
 * Wraps a nesting column, a set of parts cut from one stock length, with a repeat count quan, so
 * one object stands for quan identical stock pieces cut the same way. PartCount, TotalLength and
 * AllParts scale by quan. The other helpers pick the largest or smallest part by length, or a pair
 * of single pieces. The pair search expands parts into single pieces, walks every unordered pair
 * and returns the first whose summed length meets a threshold, wrapped in DoublePart.
 */
using System.Linq;
using System.Collections.Generic;

namespace Calteto.Nesting
{
    public class GroupedNestColumn : NestColumn
    {
        public GroupedNestColumn(int quan, double length, IEnumerable<NestPart> items) : base(length, items)
        {
            this.quan = quan;
        }
        
        public GroupedNestColumn CloneGroup()
        {
            // Parts.ToList() gives the clone its own list, but the NestPart objects inside are
            // shared with this group.
            return new GroupedNestColumn(quan, length, Parts.ToList());
        }
        internal NestPart LargestPart()
        {

            // Max throws on an empty Parts; the second pass returns the first part holding that
            // length.
            double max = Parts.Max(p => p.length);
            return Parts.First(p => p.length == max);
        }

        internal NestPart SmallestPart()
        {
            double max = Parts.Min(p => p.length);
            return Parts.First(p => p.length == max);
        }

        internal NestPart LargestPartNotEqualTo(double length)
        {
            // The max is taken over the filtered list, so the part looked up in Parts never has
            // the excluded length; null when every part has that length.
            List<NestPart> parts = Parts.Where(p => p.length != length).ToList();
            if (parts.Count > 0) {
                double max = parts.Max(p => p.length);
                return Parts.First(p => p.length == max);
            }

            return null;
        }

        internal NestPart SmallestPart(double notEqual, double biggerThan)
        {
            // biggerThan is inclusive: a part exactly that long qualifies.
            List<NestPart> parts = Parts.Where(p => p.length != notEqual && p.length >= biggerThan).ToList();
            if (parts.Count > 0)
            {
                double min = parts.Min(p => p.length);
                return Parts.First(p => p.length == min);
            }

            return null;

        }






        internal DoublePart TwoSmallestPart(double notEqual, double biggerThan)
        {
            // Sorted ascending so pairs start from the shortest pieces; only the pair's sum is
            // checked against biggerThan, not each part on its own.
            List<NestPart> parts = Parts.Where(p => p.length != notEqual).OrderBy(p => p.length).ToList();

            if (parts.Count > 1)
            {
                foreach (var result in DoubleGroupAll(parts))
                {
                    if (result.Item1.length + result.Item2.length >= biggerThan)
                    {
                        return new DoublePart(result);
                    }
                }

            }
            // Both halves are null here, so length and Smaller would throw; callers must check
            // Parts before using them.
            return new DoublePart(null, null);

        }

        internal IEnumerable<(NestPart, NestPart)> DoubleGroupAll(IEnumerable<NestPart> parts)
        {
            // Each part with quan n becomes n single pieces, so a pair can use two pieces of the
            // same length. Example: lengths 2 (quan 2) and 5 give singles 2,2,5 and pairs
            // (2,2),(2,5),(2,5).
            List<NestPart> singles = parts.SelectMany(p => p.AsSingles()).ToList();

            for (int i = 0; i < singles.Count - 1; i++)
            {
                for (int j = i; j < singles.Count; j++)
                {
                    if (i != j)
                    {
                        yield return (singles[i], singles[j]);
                    }
                }
            }
        }



        internal NestPart SmallestPart(double notEqual)
        {
            List<NestPart> parts = Parts.Where(p => p.length != notEqual).ToList();
            if (parts.Count > 0)
            {
                double min = parts.Min(p => p.length);
                return Parts.First(p => p.length == min);
            }

            return null;

        }

        public IEnumerable<NestPart> AllParts()
        {
            // Each returned part's quan is multiplied by the group count, e.g. group quan 3 with a
            // part quan 2 yields quan 6.
            return Parts.Select(p => new NestPart()
            {
                quan = quan * p.quan,
                length = p.length
            });
        }

        public GroupedNestColumn(NestColumn col, int quan)
            : this(quan, col.length, col.Parts)
        {
        }

        public override int PartCount => quan * base.PartCount;

        public int quan { get; set; }

        public double TotalLength => quan * length;

        public override string ToString()
        {
            return ToJson(true, quan);
        }

        internal class DoublePart
        {
            NestPart p1;
            NestPart p2;

            public DoublePart((NestPart, NestPart) parts)
            {
                p1 = parts.Item1;
                p2 = parts.Item2;
            }

            public DoublePart(NestPart part1, NestPart part2)
            {
                p1 = part1;
                p2 = part2;

            }

            public double length => p1.length + p2.length;

            public (NestPart, NestPart) Parts => (p1, p2);

            public NestPart Smaller
            {
                get
                {
                    // On equal lengths p2 is returned.
                    if (p1.length < p2.length)
                    {
                        return p1;
                    }
                    return p2;
                }
            }

            
        }
    }
}
