/*
 * Builds an editable reprice list for one bid and writes the edited prices back to that bid's
 * parts. Setting CurrentBid triggers Refresh, which empties the list and seeds GalvPrice. Refresh
 * also starts an unawaited pass that groups all the bid's parts by type and size and looks up each
 * pair in the IMTypeMSizeCache. Each group becomes a RepriceMaterial that holds its parts and is
 * seeded with their shared cost and designation. Groups with no cache match are split further by
 * normalized type, size and grade. Reprice then pushes every row's price, designation and
 * galvanizing value onto its parts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using Calteto.Documents;
using Calteto.Repository;

namespace DorriRio.Bids
{
    public class RepriceBidViewModel : CardsViewModelBase
    {
        /// <summary>
        /// Shared galvanizing value that Reprice applies to galvanized parts; null leaves their
        /// galvanizing untouched.
        /// </summary>
        private decimal? _galvPrice;
        private ObservableCollection<RepriceMaterial> parts;
        private IMTypeMSizeCache _cache;

        public RepriceBidViewModel(IMTypeMSizeCache cache, ILocator loc) : base(loc)
        {
            _cache = cache;
            parts = new ObservableCollection<RepriceMaterial>();
        }

        private bid _currentBid;



        public bid CurrentBid
        {
            get { return _currentBid; }
            set
            {
                _currentBid = value;
                Refresh();
            }
        }







        public void Refresh()
        {
            // The list is replaced rather than cleared, so a grouping pass still running for the
            // previous bid sees a new reference and stops.
            parts = new ObservableCollection<RepriceMaterial>();
            RaisePropertyChanged(nameof(Parts));
            var bid = CurrentBid;
            // Not awaited, so rows appear in Parts as each cache lookup completes.
            _ = ValidateAndGroupByMSize(bidEX.AllParts(bid, Locator));
            var galv = bidEX.AllParts(bid, Locator).OfType<IGalv>().Select(ig => ig.galvanize).Distinct();
            // GalvPrice is seeded only when all galvanized parts share one value: 2.5 and 2.5
            // gives 2.5, while 2.5 and 3 leaves the previous value as it was.
            if(galv.Count() == 1)
            {
                GalvPrice = galv.First();
            }
            string name = "Reprice  ";
            SetDisplayName(name + bid.name);
        }

        /// <summary>
        /// Parts whose type and size found no cache entry (null id) are split by a material built
        /// from their normalized type, size and grade, one row per group; matched parts stay
        /// together as a single row.
        /// </summary>
        private void PostMaterial(string id, IEnumerable<material> parts)
        {
            if (id == null)
            {
                var invalidParts = from a in parts
                                   group a by new material() { type = a.type.Normalize(), size = a.size.Normalize(), grade = a.grade.Normalize() } into nsg
                                   select nsg;

                foreach (var ip in invalidParts)
                {
                    AddRepricePart(ip);
                }
            }
            else
            {
                AddRepricePart(parts);
            }
        }

        private async Task ValidateAndGroupByMSize(IEnumerable<material> parts)
        {
            // Grouping uses exact string equality on the tuple, so five parts sharing a type and
            // size plus two of another size give two groups and two cache lookups.
            var groups = from a in parts.ToList()
                         group a by (type: a.type, size: a.size) into g
                         select g;
            var gitems = groups.ToList();
            // Captures the list this pass fills, so that a newer Refresh can be detected after
            // each await.
            var target = this.parts;
            
            if (gitems.Count > 0)
            {
                for (int i = 0; i < gitems.Count; i++)
                {
                    var item = gitems[i];
                    var fparts = item.ToList();
                    var msize = await _cache.FindMSize(item.Key.type, item.Key.size);
                    // If Refresh replaced the list while the lookup was pending, the rest of this
                    // pass is dropped instead of adding rows for an old bid.
                    if (!ReferenceEquals(target, this.parts))
                    {
                        return;
                    }
                    PostMaterial(msize?.Id, fparts);
                }
            }
        }

        public IEnumerable<RepriceMaterial> Parts => parts;

        /// <summary>
        /// items comes from a LINQ group and so is never empty; the row's type, size and grade are
        /// taken from its first material.
        /// </summary>
        private void AddRepricePart(IEnumerable<material> items)
        {
            var part = new RepriceMaterial(items.ToList());
            var first = items.First();
            part.type = first.type;
            part.size = first.size;
            part.grade = first.grade;
            parts.Add(part);
        }
        public void Reprice()
        {
            foreach (var p in parts)
            {
                p.Reprice(GalvPrice);
            }
        }
        public decimal? GalvPrice
        {
            get => _galvPrice;
            set
            {
                _galvPrice = value;
                RaisePropertyChanged();
            }
        }
    }

    /// <summary>
    /// One reprice row: a set of materials whose shared price and cost designation are edited
    /// together and written back by Reprice.
    /// </summary>
    public class RepriceMaterial : PropertyChangedBase
    {
        private string _size;
        IEnumerable<material> items;
        /// <summary>
        /// Seeds price only when every item has the same costper, so 1.5, 1.5 and 2 leave price at
        /// 0. desig is likewise set only when all designations match, and otherwise keeps its
        /// default, as it also does for an empty list.
        /// </summary>
        public RepriceMaterial(IEnumerable<material> items)
        {
            this.items = items;
            var cs = items.Select(t => t.costper).Distinct();
            if (cs.Count() == 1)
            {
                price = cs.First();
            }
            costdesig? cd = null;
            bool TheyMatch = true;
            foreach(var item in items)
            {
                if(cd == null)
                {
                    cd = item.costdesig;
                }
                else if(cd != item.costdesig)
                {
                    TheyMatch = false;
                    break;
                }
            }
            if (TheyMatch && cd.HasValue)
            {
                desig = cd.Value;
            }
        }
        
        private string _type;

        public string type
        {
            get => _type;
            set
            {
                _type = value;
                RaisePropertyChanged();
            }
        }

        private string _grade;

        public string grade
        {
            get => _grade;
            set
            {
                _grade = value;
                RaisePropertyChanged();
            }
        }

        public string size
        {
            get => _size;
            set
            {
                _size = value;
                RaisePropertyChanged();
            }
        }

        private decimal _price;

        /// <summary>
        /// Iterates a copy of the items; galv is applied only to items implementing IGalv, and only
        /// when it has a value.
        /// </summary>
        public void Reprice(decimal? galv=null)
        {
            foreach (var item in items.ToList())
            {
                item.Reprice(price, desig);
                if (item is IGalv galven && galv!=null)
                {
                    galven.galvanize = galv.Value;
                }
            }
        }

        public decimal price
        {
            get => _price;
            set
            {
                _price = value;
                RaisePropertyChanged();
            }
        }

        private costdesig _desig;

        public costdesig desig
        {
            get => _desig;
            set
            {
                _desig = value;
                RaisePropertyChanged();
            }
        }


    }
}
