/*
 * Defines a shipping document, made of shipper items, for a customer. FOBString derives the
 * delivery terms from two flags: will-call means pickup, otherwise FOB means delivery, and
 * otherwise the order is an install. Turning will-call on also turns FOB on, except while
 * deserializing.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Calteto.Documents;

namespace Cards.Documents;

[SyncGroup("Shipping", true)]
[SyncGroup("Shipping", nameof(number), true)]

public partial class shipper : itemorderbase<shipperitem>,
                     IShipper
{
    public shipper() { }


    bool _fob;

    public bool FOB
    {
        get => _fob;
        set => Set(ref _fob, value);
    }

    public businessLink customer
    {
        get => _business;
        set
        {
            Set(ref _business, value);
            // prospect is notified together with customer.
            RaisePropertyChanged(nameof(prospect));

        }
    }

   

    public override string DisplayDescription
        => $"Shipper {number}";

 
    protected override void willCallChanged(bool willcall)
    {
        // Skipped during load so that stored FOB values are kept as they are. Turning will-call
        // off leaves FOB unchanged.
        if (!IsDeserializing)
        {
            if (willcall)
            {
                FOB = true;                
            }
        }
    }

    [JsonIgnore]   
    public string FOBString
    {
        get
        {
            // Will-call takes priority over the FOB flag.
            if (willCall)
            {
                return "FOB PICKUP";
            }
            else if (FOB)
            {
                return "FOB DELIVERY";
            }
            else
            {
                return "INSTALL";
            }
        }
    }

    public override BusinessType BusinessType() => Cards.Documents.BusinessType.Customer;

}
