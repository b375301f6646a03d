/*
 * Row types for scope repricing. repricePart is a material row that carries a galvanizing value
 * and the partLinks behind it; its RequestSave override is empty, so edits to it issue no save.
 * Each partLink wraps one bidPart and exposes for display its costper, its costdesig, the name of
 * its price and the chain of marks of the items above it.
 */
using System;
using System.Collections.Generic;
using Cards.Documents;
using Calteto.UI.Tools;
using Calteto.UI.Tools.BaseControls;
using Calteto.Repository;
using Calteto.Documents;

namespace DorriRio.Bids
{
    public class repricePart : material
    {
        private IEnumerable<partLink> _parts;
        private decimal _galvanize;

        public decimal galvanize
        {
            get => _galvanize;
            set => Set(ref _galvanize, value);
        }
        public IEnumerable<partLink> parts
        {
            get => _parts;
            set => Set(ref _parts, value);
        }

        public override void RequestSave(string property) { }
    }

    public class partLink : PropertyChangedBase, IComparable
    {
        bidPart _part;
        ILocator loc;
        public partLink(bidPart p, ILocator loc)
        {
            this.loc = loc;
            _part = p;
        }

        public bidPart Part => _part;
        private IBidItem parent => bidPartEX.Parent(_part, loc);
        private bidPrice price => bidPartEX.Price(_part, loc) as bidPrice;
        public string Parent => ParentPath(parent, null) ?? string.Empty;
        public string Price => price?.Name;
        public decimal CostPer => _part.costper;
        public costdesig CostDesig => _part.costdesig;

        /// <summary>
        /// Ordering follows the wrapped bidParts; any object that is not a partLink compares as
        /// equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is partLink pl)
            {
                return _part.CompareTo(pl._part);
            }
            return 0;
        }

        /// <summary>
        /// Walks up from item through SOV_EX.Parent, prepending each mark with "-&gt;", until it
        /// reaches a bidPrice or null. For group A under group B under a price, starting at A gives
        /// "B-&gt;A". A part whose parent is the price gives null, which Parent turns into an empty
        /// string.
        /// </summary>
        public string ParentPath(IBidItem item, string mark)
        {
            if (item is bidPrice)
            {
                return mark; // the original mark ..
            }
            if (item == null)
            {
                return mark; // the original mark ..
            }
            else
            {
                string newMark = string.Empty;
                if (mark == null)
                {
                    newMark = Mark(item);
                }
                else
                {
                    newMark = Mark(item) + "->" + mark;
                }
                return ParentPath(SOV_EX.Parent(item, loc) as IBidItem, newMark);
            }
        }

        public string Mark(IBidItem item)
        {
            switch (item)
            {
                case bidGroup g:
                    return g.mark;

                case bidPrice p:
                    return p.Name;

                case bid bid:
                    return bid.number;

                default:
                    return string.Empty;
            }
        }
    }
}
