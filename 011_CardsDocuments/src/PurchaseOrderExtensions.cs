/*
 * Resolves what a purchase order, work order or bid refers to through an ILocator: the vendor
 * business, its contacts, the order's items and the address to email. It also recomputes order
 * money. ReCalc rounds each line total to pennies, sets tax from the taxable lines and then the
 * grand total, which needs the freshly computed tax, and finally the sorted job list. The GetEmail
 * overloads report lookup exceptions to the error service and return null.
 */
using System.Collections.ObjectModel;
using Calteto.Repository;
using Calteto.Services;
using Calteto.Tools;

namespace Cards.Documents;

public static class PurchaseOrderExtensions
{
    public static bool CanEmail(this purchaseorder po, ILocator loc)
    {
        // Unlike GetEmail, an exception during the lookup propagates from here instead of being
        // reported.
        return ResolveVendorEmail(Vendor(po, loc), po.contact).NotEmpty();
    }

    public static string? GetEmail(this purchaseorder po, ILocator loc)
    {
        try
        {
            return ResolveVendorEmail(Vendor(po, loc), po.contact);
        }
        catch (Exception e)
        {
            ErrorServiceFactory.Current.SendAsync(e);
        }

        return null;
    }

    public static string? GetEmail(this IBid b, ILocator loc)
    {
        try
        {
            var customer = b.Customer(loc);
            var contact = b.Contact(loc);
            // A bid prefers its contact's email and falls back to the customer's; null when
            // neither has one.
            if (contact != null && contact.HasEmail())
                return contact.GetEmail();
            if (customer != null && customer.HasEmail())
                return customer.GetEmail();
        }
        catch (Exception e)
        {
            ErrorServiceFactory.Current.SendAsync(e);
        }

        return null;
    }

    public static string? GetEmail(this workorder wo, ILocator loc)
    {
        try
        {
            return ResolveVendorEmail(Vendor(wo, loc), wo.contact);
        }
        catch (Exception e)
        {
            ErrorServiceFactory.Current.SendAsync(e);
        }

        return null;
    }

    public static contact? Contact(this orderbase po, ILocator loc)
    {
        return FindVendorContact(Prospect(po, loc), po.contact);
    }

    public static contact? Contact(this purchaseorder po, ILocator loc)
    {
        return FindVendorContact(Vendor(po, loc), po.contact);
    }

    public static string? MissingVendorContactMessage(this IOrderBase order, ILocator loc)
    {
        return MissingVendorContactMessage(Prospect(order, loc), order.contact);
    }

    public static contact? FindVendorContact(business? vendor, contactLink? link)
    {
        // Null when the vendor or link is missing, the link has no id, the vendor has no contact
        // list, or no contact has that id.
        if (vendor == null || link == null || !link.Id.NotEmpty())
            return null;
        var contacts = vendor.Contacts;
        if (contacts == null)
            return null;
        return contacts.FirstOrDefault(ct => ct.Id == link.Id);
    }

    public static string? MissingVendorContactMessage(business? vendor, contactLink? link)
    {
        if (vendor == null || link == null || !link.Id.NotEmpty())
            return null;
        var contacts = vendor.Contacts;
        // Null means there is nothing to check or the linked contact is still on the vendor.
        // Otherwise the text names both, using generic wording when either name is empty.
        if (contacts?.Any(ct => ct.Id == link.Id) == true)
            return null;
        var contactName = link.Name.NotEmpty() ? link.Name : "The selected contact";
        var vendorName = vendor.name.NotEmpty() ? vendor.name : "this vendor";
        return $"{contactName} is not a contact on {vendorName}. This order still lists that contact.";
    }

    public static string? ResolveVendorEmail(business? vendor, contactLink? link)
    {
        // The linked contact's email wins; the vendor's own email is the fallback, so a stale or
        // emailless contact still yields the vendor address.
        var selected = FindVendorContact(vendor, link);
        if (selected?.HasEmail() == true)
            return selected.GetEmail();
        return vendor?.HasEmail() == true ? vendor!.GetEmail() : null;
    }

    public static business? Prospect(this IOrderBase po, ILocator loc)
    {
        po.BusinessType();
        return po.prospect?.Id is { } id ? loc.GetDocument<business>(id) : null;
    }

    public static IEnumerable<contact> ProspectContacts<TItem, TProspect>(
        this IItemOrderBase<TItem> order,
        ILocator loc)
        where TItem : orderitem
        where TProspect : prospectLink
    {
        // An absent order or prospect link gives an empty sequence rather than null.
        var prospect = order != null && (IOrderBase)order is var po && po.prospect is { } link
            ? Contacts<businessLink>(link, loc)
            : null;
        return prospect ?? Enumerable.Empty<contact>();
    }

    public static prospect? FullProspect<TProspect>(this TProspect? pros, ILocator loc)
        where TProspect : prospectLink
    {
        // Only business links are resolved; any other link type, or a business missing from the
        // cache, returns null.
        if (pros is businessLink bLink)
        {
            var p = loc.GetDocument<business>(bLink.Id);
            if (p != null)
                return p;
        }

        return null;
    }

    public static ObservableCollection<contact> Contacts<TProspect>(this TProspect? pros, ILocator loc)
        where TProspect : prospectLink
    {
        return pros.FullProspect(loc)?.Contacts ?? new ObservableCollection<contact>();
    }

    public static IDocumentSet<contactLink> ContactLinks<TProspect>(this TProspect? pros, ILocator loc)
        where TProspect : prospectLink
    {
        var full = pros.FullProspect(loc);
        // Each contact is wrapped in a new contactLink; an unresolved prospect gives an empty set.
        return full?.Contacts.Transform(c => new contactLink(c))
            ?? DocumentSet<contactLink>.Empty();
    }

    public static IDocumentSet<contactLink> ContactLinks(this IOrderBase order, ILocator loc)
    {
        return (order?.prospect != null
            ? order.prospect.ContactLinks(loc)
            : null)
            ?? DocumentSet<contactLink>.Empty();
    }

    public static DocumentSet<TItem> Items<TItem>(
        this IItemOrderBase<TItem> order,
        ILocator loc)
        where TItem : class, IOrderItem, IDocument
    {
        // Items belong to the order when their number equals the order's number; the query runs
        // against the locator's cache.
        return loc.CacheQuery<TItem>(i => i.number == ((IOrderBase)order).number);
    }

    /// <summary>
    /// Resolve the vendor business referenced by the document's prospect link.
    /// </summary>
    /// <returns>The vendor business document, or <c>null</c> if not linked or not loaded.</returns>
    public static business? Vendor(this purchaseorder po, ILocator loc)
    {
        return loc.GetDocument<business>(po?.prospect?.Id);
    }

    public static business? Vendor(this workorder wo, ILocator loc)
    {
        return wo?.prospect?.Id is { } id ? loc.GetDocument<business>(id) : null;
    }

    public static void ReCalc(this IOrderBase po, IEnumerable<IOrderItem> items)
    {
        foreach (var item in items)
        {
            var displayed = MaterialMoney.DisplayedAmount(item.totalcost);
            // Only totals with sub-penny fractions are rewritten, so 10.1234 becomes 10.12 while
            // totals already in whole pennies are left untouched.
            if (displayed != item.totalcost)
                item.SetTotalCost(displayed);
        }

        po.CalcTax(items);
        po.CalcTotal(items);
        po.SumJobs(items);
    }

    static void SumJobs(this IOrderBase po, IEnumerable<IOrderItem> items)
    {
        var jobs = items
            .Select(j => j.job)
            .Where(j => j.NotEmpty())
            .Distinct()
            .OrderBy(j => j)
            .ToList();
        // The jobs are distinct, non-empty and sorted, so an unchanged set compares equal and
        // JobNumbers keeps its existing list.
        if (Enumerable.SequenceEqual(po.JobNumbers, jobs))
            return;
        po.JobNumbers = jobs;
    }

    static void CalcTax(this IOrderBase po, IEnumerable<IOrderItem> items)
    {
        // Example: a taxable total of 250.00 at a TaxRate of 0.0825 gives 20.625 before rounding
        // to two places; a null rate gives zero tax.
        po.Tax = (items.TaxableItemsTotal() * (po.TaxRate ?? 0.0M)).RoundTo(2);
    }

    /// <summary>
    /// Back-calculate the fractional rate (e.g. 0.08) from the stored tax and taxable item total.
    /// </summary>
    public static void CalcTaxRate(this IOrderBase po, IEnumerable<IOrderItem> items)
    {
        var taxable = items.TaxableItemsTotal();
        // Example: a Tax of 20.63 over a taxable total of 250.00 gives 0.08252. With no taxable
        // amount the rate is set to zero instead of dividing.
        if (taxable > 0)
            po.TaxRate = (po.Tax / taxable).RoundTo(5);
        else
            po.TaxRate = 0.0M;
    }

    static void CalcTotal(this IOrderBase po, IEnumerable<IOrderItem> items)
    {
        // Line totals are summed as displayed pennies, so Total agrees with the rounded figures
        // shown on each line.
        po.Total = items.ItemsTotal() + po.Tax + po.Freight;
    }

    public static decimal ItemsTotal(this IEnumerable<IOrderItem> items)
    {
        static decimal Amount(IOrderItem item) => MaterialMoney.DisplayedAmount(item.totalcost);
        return items.Sum(Amount);
    }

    public static decimal TaxableItemsTotal(this IEnumerable<IOrderItem> items)
    {
        return items.Where(poi => poi.taxable).Sum(i => MaterialMoney.DisplayedAmount(i.totalcost));
    }

    public static purchaseorder? PO(this poitem item, ILocator loc)
    {
        // Finds the owning order by matching number among cached orders; null if none matches.
        return loc.CacheQuery<purchaseorder>(po => po.number == item.number).FirstOrDefault();
    }
}
