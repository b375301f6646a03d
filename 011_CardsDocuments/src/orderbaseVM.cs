/*
 * Forwards the header fields of order records, such as dates, freight, tax, totals, shipping and
 * contacts, to the wrapped order. The second class serves orders that have line items and adds
 * glue, search words and an item set. Contacts is rebuilt from the record on every read, while the
 * item set is built on the first read and kept in _items.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using Microsoft.Extensions.DependencyInjection;
using Cards.Documents.Extensions;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

/// <summary>
/// Open generic: concrete order types supply TOrder, which must implement IOrderBase.
/// </summary>
public class orderbaseVM<TOrder> : MainDocumentVM<TOrder>, IOrderBaseVM
    where TOrder : IOrderBase
{
    public orderbaseVM(ILocator loc) : base(loc) { }

    public orderbaseVM(TOrder order, ILocator loc) : base(order, loc) { }

    public contactLink? contact
    {
        get => doc.contact;
        set => doc.contact = value;
    }

    public DateTime? date
    {
        get => doc.date;
        set => doc.date = value;
    }

    public DateTime? dueDate
    {
        get => doc.dueDate;
        set => doc.dueDate = value;
    }

    public decimal Freight
    {
        get => doc.Freight;
        set => doc.Freight = value;
    }

    public List<string> JobNumbers
    {
        get => doc.JobNumbers;
        set => doc.JobNumbers = value;
    }

    public long number
    {
        get => doc.number;
        set => doc.number = value;
    }

    public string? paymentType
    {
        get => doc.paymentType;
        set => doc.paymentType = value;
    }

    public string ShipTo
    {
        get => doc.ShipTo;
        set => doc.ShipTo = value;
    }

    public address ShipToAddress
    {
        get => doc.ShipToAddress;
        set => doc.ShipToAddress = value;
    }

    public decimal Tax
    {
        get => doc.Tax;
        set => doc.Tax = value;
    }

    public decimal? TaxRate
    {
        get => doc.TaxRate;
        set => doc.TaxRate = value;
    }

    public decimal Total
    {
        get => doc.Total;
        set => doc.Total = value;
    }

    public bool willCall
    {
        get => doc.willCall;
        set => doc.willCall = value;
    }

    /// <summary>
    /// Not cached: every read calls ContactLinks with the locator again.
    /// </summary>
    public IDocumentSet<contactLink> Contacts => doc.ContactLinks(Locator);

    public businessLink? prospect
    {
        get => doc.prospect;
        set => doc.prospect = value;
    }

    /// <summary>
    /// Forwarded as a method call on each use, not stored here.
    /// </summary>
    public BusinessType BusinessType() => doc.BusinessType();

    public void SetBusiness(business p) => doc.SetBusiness(p);
}

public class orderbaseVM<TOrder,TItem> : orderbaseVM<TOrder>, IItemOrderBaseVM<TItem>
    where TOrder : IItemOrderBase<TItem>
    where TItem : class, IOrderItem
{
    /// <summary>
    /// Null until Items is first read; then holds the set built from the record and the locator.
    /// </summary>
    private DocumentSet<TItem>? _items;

    /// <summary>
    /// Only the order-taking constructor is declared, so this class cannot be built from a locator
    /// alone.
    /// </summary>
    public orderbaseVM(TOrder order, ILocator loc) : base(order, loc) { }

    public ObservableDocumentCollection<Glue> Glue
    {
        get => doc.Glue;
        set => doc.Glue = value;
    }

    public string[] SearchWords => doc.SearchWords;

    /// <summary>
    /// Has the same body as the base class's Contacts, so either declaration returns the record's
    /// contact links for the locator.
    /// </summary>
    public IDocumentSet<contactLink> Contacts => doc.ContactLinks(Locator);

    /// <summary>
    /// Built once through ??=, so later reads return the same set object.
    /// </summary>
    public IDocumentSet<TItem> Items => _items ??= doc.Items(Locator);
}
