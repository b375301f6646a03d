using System;
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace Cards.Documents;

/// <summary>
/// BidRates is a TDocument, but can also be a compositionary class that "has-a" set of rates.
/// The composited rates retain control of <see cref="BinderRecord"/>, but edits routed to the
/// parent document would not be saved if BidRates was used directly.
/// To remedy this, we use a linked object instead that pushes down to the composited rates,
/// and forwards all events up to the parent.
/// </summary>
public class LinkRates : BidRates, IDisposable
{
    /// <summary>
    /// Every overridden rate reads and writes through _rates, so it must not be null.
    /// </summary>
    IBidRates _rates;
    Action _dispose;

    public LinkRates(IBidRates rates)
    {
        _rates = rates;
        SetupPropertyChanges();
    }

    void SetupPropertyChanges()
    {
        // For compositions (has-a) to get changes
        if (_rates is INotifyPropertyChanged notify)
        {
            // Each change in the composited rates is raised again on this object under the same
            // name, so the parent sees it.
            notify.PropertyChanged += Pc_PropertyChanged;
            // Kept so Dispose can detach the handler; until then the composited rates hold this
            // object through the event.
            _dispose = () => notify.PropertyChanged -= Pc_PropertyChanged;
        }        
    }

    private void Pc_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        RaisePropertyChanged(e.PropertyName);
    }

    /// <summary>
    /// Does nothing when the rates do not raise PropertyChanged.
    /// </summary>
    public void Dispose() => _dispose?.Invoke();

    public override decimal detailingPercent { get => _rates.detailingPercent; set =>_rates.detailingPercent=value; }
    public override decimal bondPercent { get => _rates.bondPercent; set => _rates.bondPercent = value; }
    public override decimal detailingRate { get => _rates.detailingRate; set => _rates.detailingRate = value; }
    /// <summary>
    /// Read-only here, since it only has a getter.
    /// </summary>
    public override decimal DisplayPrice { get => _rates.DisplayPrice; }
    /// <summary>
    /// Exclusions and Scope are written through ScopeMarkupJsonConverter.
    /// </summary>
    [JsonConverter(typeof(ScopeMarkupJsonConverter))]
    public override string Exclusions { get => _rates.Exclusions; set => _rates.Exclusions = value; }
    public override decimal fieldDTRate { get => _rates.fieldDTRate; set => _rates.fieldDTRate = value; }
    public override decimal fieldNightRate { get => _rates.fieldNightRate; set => _rates.fieldNightRate = value; }
    public override decimal fieldOTRate { get => _rates.fieldOTRate; set => _rates.fieldOTRate = value; }
    public override decimal fieldRate { get => _rates.fieldRate; set => _rates.fieldRate = value; }
    public override decimal galvRate { get => _rates.galvRate; set => _rates.galvRate = value; }
    public override decimal profitPercent { get => _rates.profitPercent; set => _rates.profitPercent = value; }
    public override bool RoundPrice { get => _rates.RoundPrice; set => _rates.RoundPrice = value; }
    [JsonConverter(typeof(ScopeMarkupJsonConverter))]
    public override string Scope { get => _rates.Scope; set => _rates.Scope=value; }
    public override decimal shopDTRate { get => _rates.shopDTRate; set =>_rates.shopDTRate = value; }
    public override decimal shopOTRate { get => _rates.shopOTRate; set => _rates.shopOTRate = value; }
    public override decimal shopRate { get => _rates.shopRate; set => _rates.shopRate = value; }
    public override bool TaxInstallProfit { get => _rates.TaxInstallProfit; set => _rates.TaxInstallProfit = value; }
    public override bool ProfitOnTax { get => _rates.ProfitOnTax; set=>_rates.ProfitOnTax = value; }
    public override decimal taxRate { get => _rates.taxRate; set => _rates.taxRate = value; }
    public override bool useDifferentRates { get => _rates.useDifferentRates; set => _rates.useDifferentRates = value; }
}
