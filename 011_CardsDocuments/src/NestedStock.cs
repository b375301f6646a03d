/*
 * A stock piece that carries the parts nested onto it and derives its remnant length, part count
 * and a split of weight and cost between FOB parts and the rest. When built from an item that is
 * IUsedStock, it copies the purchase flag and adds a new item made by NestingItem.Create for each
 * source part, not the source part itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents
{
    public class NestedStock : NestingItem, IUsedStock
    {
        private List<NestingItem> _parts = new List<NestingItem>();

        public NestedStock(int length, int quan, int used = 0, bool buy = false) : base(length, quan, used)
        {
            Purchase = buy;
           
        }

        public NestedStock()
        {
        }

        public NestedStock(INestingItem item) : base(item)
        {
            CreateFromItem(item);
        }

        public NestedStock(INestingItem item, int quan) : base(item, quan)
        {
            CreateFromItem(item);
        }

        private void CreateFromItem(INestingItem item)
        {
            if (item is IUsedStock used)
            {
                Purchase = used.Purchase;
                foreach (NestingItem nestingItem in used.Parts)
                {
                    NestingItem part = NestingItem.Create(nestingItem);
                    Parts.Add(part);
                }
            }
        }

        /// <summary>
        /// When every part is FOB, including when there are no parts because All is true on an
        /// empty list, the whole stock totalcost counts as FOB and InstallPrice becomes 0;
        /// otherwise only FOB parts' totalcost is summed.
        /// </summary>
        public decimal FobPrice()
        {
            return Parts.All(p => p.IsFob) ? totalcost : Parts.Where(p => p.IsFob).Sum(p=>p.totalcost);
        }

        public decimal FobWeight()
        {
            return Parts.All(p => p.IsFob)? weight : Parts.Where(p=>p.IsFob).Sum(p => p.weight);
        }

        /// <summary>
        /// The weight left after the FOB share.
        /// </summary>
        public decimal InstallWeight()
        {
            return weight - FobWeight();
        }

        public decimal InstallPrice()
        {
            return totalcost - FobPrice();
        }

        public List<NestingItem> Parts
        {
            get { return _parts; }
            set
            {
                // A null value is replaced with an empty list; a change re-announces rem,
                // RemnantString and partCount.
                if (Set(ref _parts, value ?? new List<NestingItem>()))
                {
                    RaisePropertyChanged(nameof(rem));
                    RaisePropertyChanged(nameof(RemnantString));
                    RaisePropertyChanged(nameof(partCount));
                }
            }
        }


        /// <summary>
        /// Stock length minus quan times length for each part; e.g. length 240 with parts 2×100 and
        /// 1×30 gives 10, and it goes negative when overfilled.
        /// </summary>
        public int rem => length - Parts.Sum(p => p.quan * p.length); 


        [JsonIgnore]
        public string RemnantString => Length.New(rem).ToString();

        /// <summary>
        /// Counts pieces by summing quan, not list entries.
        /// </summary>
        public int partCount => Parts.Sum(p => p.quan);
    }
}
