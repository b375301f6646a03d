/*
 * Two holder types that nest by alternating: LengthCollection maps double keys to QuanCollection,
 * which maps double keys back to LengthCollection, and each level carries a Level number.
 */
using System.Collections.Generic;

namespace Calteto.Nesting
{
    public class LengthCollection
    {
        public int? Level { get; set; }

        public Dictionary<double, QuanCollection> Items { get; set; }

        public NestColumn Item { get; set; }

        public void Store(NestColumn item)
        {
            if (Level != null)
            {

            }
        }
    }

    public class QuanCollection
    {
        public int Level { get; set; }

        public Dictionary<double, LengthCollection> Items { get; set; }
    }
}
