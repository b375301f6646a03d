/*
 * Shared base for order documents: contact, business link, ship-to address, job numbers, dates,
 * money totals and a will-call flag, with every property change routed through Set. Subclasses
 * supply the business type and search words, and they may react to will-call changes by overriding
 * willCallChanged.
 */
using System;
using System.Collections.Generic;
using Calteto.Repository;

namespace Cards.Documents;

public abstract class orderbase : TDocument, IOrderBase
{
    /// <summary>
    /// Backs the prospect property; it is protected, so subclasses can read it directly.
    /// </summary>
    protected businessLink? _business;
    
    /// <summary>
    /// Creates the contact, ship-to address and job list up front so they start non-null; the
    /// address receives this document and its property name.
    /// </summary>
    public orderbase()
    {
        _contact = new contactLink();
        _shipToAddress = new address(this, nameof(ShipToAddress));
        _jobNumbers = [];
    }
    public abstract BusinessType BusinessType();

    private List<string>    _jobNumbers;
    private decimal?        _taxRate;
    private address         _shipToAddress;
    private contactLink     _contact;
    private string?          _paymentType;
    private decimal         _freight;
    private decimal         _total;
    private bool            _willCall;
    private decimal         _tax;
    private string?          _shipTo;
    private DateTime?        _date;
    private long            _number;
    private DateTime?        _dueDate;


    public List<string>    JobNumbers { get => _jobNumbers;       set => Set(ref _jobNumbers, value); }
    public contactLink     contact    { get => _contact;          set => Set(ref _contact, value); }
    public businessLink? prospect { get => _business; set => Set(ref _business, value); }
    
    /// <summary>
    /// Assigns a business to prospect, which relies on business being assignable to businessLink.
    /// </summary>
    public void SetBusiness(business p)
    {
        prospect = p;
    }
    public string?          paymentType { get => _paymentType;      set => Set(ref _paymentType, value); }
    public DateTime?        date        { get => _date;             set => Set(ref _date, value); }
    public DateTime?        dueDate     { get => _dueDate;          set => Set(ref _dueDate, value); }
    public decimal         Freight     { get => _freight;          set => Set(ref _freight, value); }
    public virtual long number {
        get => _number;
        set => Set(ref _number, value);
    }
    public string?          ShipTo      { get => _shipTo;           set => Set(ref _shipTo, value); }
    /// <summary>
    /// Never returns null. A missing address is created on read with the parameterless constructor,
    /// while assigning null stores a new address built with this document and the property name.
    /// </summary>
    public address         ShipToAddress { 
        get => _shipToAddress ??= new address(); 
        set => Set(ref _shipToAddress, value ?? new address(this, nameof(ShipToAddress))); 
    }
    public decimal         Tax         { get => _tax;              set => Set(ref _tax, value); }
    public decimal?         TaxRate     { get => _taxRate;           set => Set(ref _taxRate, value); }
    public decimal         Total       { get => _total;            set => Set(ref _total, value); }
    public bool            willCall    { 
        get => _willCall;           
        set
        {
            // The hook runs only when Set returns true, and it receives the new value.
            if (Set(ref _willCall, value))
            {
                willCallChanged(_willCall);
            }
        } 
    }

    /// <summary>
    /// Empty by default; overrides are called after each reported change of willCall.
    /// </summary>
    protected virtual void willCallChanged(bool willcall)
    {
        
    }

    
    public abstract   string[]        SearchWords { get; }
    
    protected void ProspectChanged()
    {
        
    }

}
