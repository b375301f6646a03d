/*
 * Wraps a jobExtraPrice document for UI binding and re-raises each of its property changes under
 * this view model as sender. Changing RoundPrice or PriceType starts Recalculate, which finds the
 * parent jobExtra and runs RecalcJobExtra: price, job type, percent complete, schedule of values
 * (SOV), then the whole job calculation. After that it copies the rounding flag onto the matching
 * SOV price. UpdateSOV rebuilds SOV entries from the linked bid price for Base and BaseFOB types,
 * and deletes the existing SOV price tree for any other type. Instances order by Id.
 */
using Autofac;
using Cards.Documents;
using Cards.Services;
using DorriRio.Tools;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Jobs
{
    public class JobExtraPriceViewModel : INotifyPropertyChanged, IComparable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private jobExtraPrice price;
        IMTypeMSizeCache sizeCache;
        public JobExtraPriceViewModel(jobExtraPrice p, IMTypeMSizeCache cache)
        {
            sizeCache = cache;
            price = p;
            // Precondition: the price must belong to at least one repository, or construction
            // fails before any change forwarding is set up.
            if(IDocumentEX.Repositories(p).None())
            {
                throw new Exception("Job Extra Repositories are none");
            }
         
            WeakEventManagerHelper.WeakPropertyChanged(price,  (s, e) =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(e.PropertyName));
            });
        
        }
       

        public string Id
        {
            get
            {
                return price.Id;
            }
        }
        public string Name
        {
            get { return price.Name; }
            set { price.Name = value; }
        }
        public bool IsBase
        {
            get
            {
                return price.IsBase;
            }
            set { price.IsBase = value; }
        }
        public bool IncludeInBase
        {
            get { return price.IncludeInBase; }
            set { price.IncludeInBase = value; }
        }
        public bool fob
        {
            get { return price.fob; }
            set { price.fob = value; }
        }
        public bool IsActive
        {
            get { return price.IsActive; }
            set { price.IsActive = value; }
        }

        public decimal DisplayPrice
        {
            get { return price.DisplayPrice; }
        }

        public bool RoundPrice
        {
            get { return price.RoundPrice; }
            set
            {
                // Only a real change triggers recalculation. Recalculate is started without
                // awaiting, so the setter returns before the work finishes.
                if (!object.Equals(price.RoundPrice, value))
                {
                    price.RoundPrice = value;
                    Recalculate();
                }
            }
        }
        public string JobType
        {
            get { return price.JobType; }
            set
            {
                price.JobType = value;
            }
        }



        public ExtraPriceType? PriceType
        {
            get { return price.PriceType; }
            set
            {
                if (!object.Equals(price.PriceType, value))
                {
                    price.PriceType = value;
                    Recalculate();
                }
            }
        }



        public async Task Recalculate()
        {
            // If the parent is not a jobExtra (for example a price with no parent), nothing is
            // recalculated.
            var job = price.GetParentDoc();
            if (job is jobExtra jex)
            {
                await RecalcJobExtra(jex, price);
                // Runs after the SOV has been rebuilt, so the rounding flag lands on the SOV price
                // that UpdateSOV just created or kept.
                UpdateSOVRounded(jex, price);
            }
        }

        internal async Task RecalcJobExtra(jobExtra jex, jobExtraPrice bp)
        {
            // The price, job type and percent complete of the extra are refreshed before the SOV
            // is rebuilt from them. The owning job is recalculated last, with the size cache from
            // the constructor.
            jobEX.RecalcPrice(jex);
            jobEX.RefreshJobType(jex);
            jobEX.RecalcPercentComplete(jex);
            await UpdateSOV(jex, bp);
            var job = jobEX.Job(jex);
            if (job != null)
            {
                await calculationEX.RecalculateAsync(job, sizeCache, false);
            }
        }

        void UpdateSOVRounded(jobExtra jex, jobExtraPrice bp)
        {
            var sop = sovEX.GetSOVPrice(bp);
            if (sop != null)
            {
                sop.RoundPrice = bp.RoundPrice;
            }
        }


        internal async Task UpdateSOV(jobExtra jex, jobExtraPrice bp)
        {
            // The Base and BaseFOB branches are the same except for the last flag passed to
            // jobEX.UpdateSOV: false for Base, true for BaseFOB.
            if (bp.PriceType == ExtraPriceType.Base)
            {
                var bidServ = AutoLocator.Current.Resolve<Cards.Services.BidFunctionService>();

                var data = await bidServ.LoadBidPrice(bp.bidPriceId);

                bidPrice bidprice = null;
                // Every IDocument returned is stored through the price. If several bidPrice items
                // come back, the last one is used.
                foreach (var item in data)
                {
                    if (item is IDocument d)
                    {
                        price.StoreDocument(d);
                        if (item is bidPrice bp1)
                        {
                            bidprice = bp1;
                        }
                    }
                }

                // Loads the bid price directly only when related documents came back without one.
                // If LoadBidPrice returns nothing, no SOV update happens.
                if (data.Any() && bidprice == null)
                {
                    bidprice = await bidServ.LoadAsync<bidPrice>(bp.bidPriceId);

                    if (bidprice != null)
                    {
                        price.StoreDocument(bidprice);
                    }
                }

                if (bidprice != null)
                {
                    jobEX.UpdateSOV(jex, bidprice, false);
                }
            }
            else if (bp.PriceType == ExtraPriceType.BaseFOB)
            {
                var bidServ = AutoLocator.Current.Resolve<Cards.Services.BidFunctionService>();
                var data = await bidServ.LoadBidPrice(bp.bidPriceId);

                bidPrice bidprice = null;
                foreach (var item in data)
                {
                    if (item is IDocument d)
                    {
                        price.StoreDocument(d);
                        if (item is bidPrice bp1)
                        {
                            bidprice = bp1;
                        }
                    }
                }

                if (data.Any() && bidprice == null)
                {
                    bidprice = await bidServ.LoadAsync<bidPrice>(bp.bidPriceId);

                    if (bidprice != null)
                    {
                        price.StoreDocument(bidprice);
                    }
                }

                if (bidprice != null)
                {
                    jobEX.UpdateSOV(jex, bidprice, true);
                }
            }
            else
            {
                // Any other price type, including null, removes the SOV price for this extra along
                // with all of its descendants.
                var sop = sovEX.GetSOVPrice(bp);
                if (sop != null)
                {
                    DeleteItem(sop);
                }
            }
            // Runs after every branch, so the owning job is reloaded and recalculated even when no
            // bid price was found.
            jex?.Job()?.ReloadAndRecalc();
        }



        /// <summary>
        /// Deletes depth-first: children before their parent. The child list is copied with ToList
        /// so the loop is not walking the collection while its items are deleted. A null argument
        /// matches none of the type tests and does nothing.
        /// </summary>
        internal void DeleteItem(ISOV p)
        {
            if (p != null)
            {
                foreach (var d in sovEX.SOVChildren(p).ToList())
                {
                    DeleteItem(d);
                }
            }
            if (p is sovPrice spr)
            {
                spr.Delete();
            }
            else if (p is sovGroup sg)
            {
                sg.Delete();
            }
            else if (p is sovPart part)
            {
                part.Delete();
            }
            else if (p is jobSOV js)
            {
                js.Delete();
            }
        }


        /// <summary>
        /// Compares against either a raw jobExtraPrice or another view model by Id, using
        /// culture-sensitive string comparison. Any other object, including null, gives -1.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is jobExtraPrice jp)
                return this.Id.CompareTo(jp.Id);
            else if (obj is JobExtraPriceViewModel jpv)
                return this.Id.CompareTo(jpv.Id);
            else
                return -1;
        }
    }
}
