/*
 * Extension queries and helpers on bids and their items: finding a bid's prices, groups, parts,
 * customer and contact through an ILocator, building file names and job text, copying bids,
 * assigning hierarchy ids, and creating child groups and parts. Queries filter on bidId equal to
 * the bid's Id, and lookups of linked documents return null when nothing is found.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents
{
    public static class bidEX
    {

        /// <summary>
        /// One service instance is shared by every call to VerifyHierarchyId.
        /// </summary>
        static HierarchyIdService hierarchyService = new HierarchyIdService();

        public static DocumentSet<bidPrice> Prices(this IBid b,ILocator loc)
        {
            // Returns every price whose bidId matches, with no active filter.
            return b.RefreshQuery<bidPrice>(d => d.bidId, d => d.bidId == b.Id, loc);
        }

        public static string GetJobInfo(this IBid doc)
        {
            // Only a concrete bid produces text: name, address and number on three lines. Any
            // other IBid gives an empty string.
            if(doc is bid b)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(b.name);
                sb.AppendLine(b.address.ToString());
                sb.AppendLine($"PELSALOR# {b.number}");
                return sb.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Mark the bid VM as superceded unless it's in an AWARDED state in which case we don't do anything to it.
        /// </summary>
        /// <param name="b"></param>
        public static void MarkSuperseded(this IBid b)
        {
            if (b.Status == BidStatus.AWARDED)
                return;
            b.Status = BidStatus.SUPERSEDED;
        }
        public static void MarkSuperseded(this IBidVM b)
        {
            if (b.Status == BidStatus.AWARDED)
                return;
            b.Status = BidStatus.SUPERSEDED;
        }

        /// <summary>
        /// Makes sure that the item has a valid hierarchyId, using parent if present, or creating new base id if none provided.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="loc"></param>
        /// <returns>false if the item is a new base item</returns>
        public static bool VerifyHierarchyId(this IBidItem item,ILocator loc)
        {
            // Cases: an existing id returns true. A parent with an id gives a child id and true.
            // No parent gives a new root id and false. A parent without an id, or one that is not
            // IHaveParent, leaves the id empty and returns false.
            if(item.HierarchyId.IsEmpty())
            {
                if(item.Parent(loc) is IHaveParent p)
                {
                    if(p.HierarchyId.NotEmpty())
                    {
                        item.HierarchyId = hierarchyService.CreateHierarchyId(p.HierarchyId);
                        return true;
                    }
                }
                else if(item.Parent(loc) == null)
                    item.HierarchyId = hierarchyService.CreateHierarchyId(null);
            }
            else
                return true;
            return false;
        }

        /// <summary>
        /// Returns is the item is active, and checks to see if any of its parents are inactive
        /// </summary>
        /// <param name="item"></param>
        /// <param name="loc"></param>
        /// <returns></returns>
        public static bool ActiveNow(this IBidItem item,ILocator loc)
        {
            if (item.IsActive)
            {
                var parent = item.Parent(loc);
                // A parent that exists but is not an IBidItem counts as inactive, so the item is
                // reported inactive too.
                return parent == null || (parent is IBidItem p && p.ActiveNow(loc));
            }
            return false;
        }

        public static string ParentId(this IBidGroup g,ILocator loc)
        {
            return 
                g.parentId ?? g.AdditionalStringData("drawingId") ?? g.PriceId(loc);
        }
        public static string? ParentId(this IBidPart p)
        {
            //first we check the parentId, then the assemblyId property.

            var ret = p.parentId ?? p.AdditionalStringData("assemblyId");

            // An empty result is turned into null, so callers only test for null.
            return ret.IsEmpty() ? null : ret;
        }

        public static string FileName(this IBid b)
        {
            // For example, number 1200 with revision B gives 1200B; without a revision, just the
            // number.
            if (b.Revision.NotEmpty())
                return b.number + b.Revision;
            return b.number;
        }

        public static async Task SetDefaultRates(this IBid b,ILocator loc)
        {
            var c = await loc.GetCompany();
            b.UpdateRates(c.DefaultBiddingRates);
        }
        public static async Task SetDefaultRates(this IHaveBidRates b, ILocator loc)
        {
            var c = await loc.GetCompany();
            b.Rates.UpdateRates(c.DefaultBiddingRates);
        }

        public static void UpdateCustomer(this IBid Bid, ILocator loc)
        {
            if (Bid != null)
            {
                //we want update the company name and attention person if needed.
                var customer = Bid.Customer(loc);
                if (customer != null)
                {
                    // The customer and contact references are replaced with the stored documents.
                    // The contact is replaced only when it is found in that customer's contacts.
                    Bid.customer = customer;
                    var contact = Bid.Contact(loc);
                    if (contact != null)
                        Bid.Contact = contact;
                }
            }
        }
        public static IEnumerable<bidPrice> BasePrices(this IBid b, ILocator loc)
        {
            return b.RefreshQuery<bidPrice>(d => d.bidId, d => d.bidId == b.Id && d.IsActive && d.IncludeInBase, loc);
        }
        public static bidPrice BasePrice(this IBid b, ILocator loc)
        {
            // An explicit IsBase price wins. Otherwise the first active price included in the base
            // is used, or null when there is none.
            var ret = b.CacheQuery<bidPrice>(d => d.bidId == b.Id && d.IsBase, loc).FirstOrDefault();
            if (ret != null)
                return ret;
            ret = b.BasePrices(loc).FirstOrDefault();
            return ret;
        }

        public static IEnumerable<bidPrice> ActivePrices(this IBid b, ILocator loc)
        {
            return b.CacheQuery<bidPrice>(d => d.bidId == b.Id && d.IsActive, loc); 
        }

        public static ReadOnlyObservableCollection<bidGroup> AllGroups(this IBid b, ILocator loc)
        {
            return b.RefreshQuery<bidGroup>(d => d.bidId, d => d.bidId == b.Id, loc);
        }

        public static ReadOnlyObservableCollection<bidPart> AllParts(this IBid b, ILocator loc)
        {
            return b.RefreshQuery<bidPart>(d => d.bidId, d => d.bidId == b.Id, loc);
        }

        public static contact Contact(this IBid b, ILocator loc)
        {
            string? contactid = b?.Contact?.Id;
            business customer = b?.Customer(loc);
            // A missing contact id returns null even when the customer exists. The contact is then
            // looked up inside the customer record.
            if (contactid == null)
                return null;
            return customer?.Contact(contactid);
        }

        public static bid Copy(this IBid b)
        {
            bid r = new bid();
            Mapper.Map(b, r);
            return r;
        }

        public static bid CopyTo(this bid bid, bid newBid)
        {
            //preserve some stuff in the new bid
            string id = newBid.Id;
            string no = newBid.number;
            newBid.StartMapping();
            Mapper.Map(bid, newBid);
            newBid.Id = id;
            newBid.number = no;
            newBid.EndMapping();
            return newBid;
        }
        public static business Customer(this IBid b, ILocator loc)
        {
            string? id = b?.customer?.Id;
            return loc.GetDocument<business>(id);
        }

        public static IEnumerable<contact> CustomerContacts(this IBid b, ILocator loc)
        {
            business customer = b.Customer(loc);
            // With no customer, an empty collection is returned instead of null.
            return customer?.Contacts ?? new ObservableDocumentCollection<contact>();
        }

        public static bidGroup NewGroup(this IBidItem dwg,ILocator loc)
        {
            // New groups and parts get a fresh id, are attached to their parent and take its
            // bidId, so the bid's queries find them.
            var g = new bidGroup();
            g.SetNewId();
            g.SetParent(dwg, loc);
            g.bidId = dwg.bidId;
            return g;
        }
        public static bidPart NewPart(this bidGroup asm,ILocator loc)
        {
            var p = new bidPart();
            p.SetNewId();
            p.SetParent(asm, loc);
            p.bidId = asm.bidId;
            return p;
        }
    }
}
