/*
 * Code-behind for a Blazor component that edits fields of bid items. Each handler reads the raw
 * change event, parses it, and returns without doing anything if the text does not parse.
 * Otherwise it writes the value to the bid model and raises OnEdited so the parent can react. A
 * change to price rounding also tells the cascaded view model.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using DorriRio.Bids;

    namespace DorriRio.Blazor.Bids;

public partial class BidCurrentItemFields : ComponentBase
{
    private const string AttentionIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M11 7h2v2h-2zm0 4h2v6h-2zm1-9C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8z\"/>";

    private const string AttentionToggledIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-6h2v6zm0-8h-2V7h2v2z\"/>";

    [CascadingParameter]
    public required BidsViewModel VM { get; set; }

    [Parameter]
    public EventCallback OnEdited { get; set; }

    /// <summary>
    /// A null value becomes an empty string, which fails every numeric parse below, so clearing a
    /// field leaves the stored value as it was.
    /// </summary>
    private static string Text(ChangeEventArgs e) => e.Value?.ToString() ?? string.Empty;

    /// <summary>
    /// Checkbox events usually carry a bool. Any other value is parsed as text, so "true" counts as
    /// checked, and null or unparseable text counts as false.
    /// </summary>
    private static bool Checked(ChangeEventArgs e) => e.Value switch
    {
        bool b => b,
        _ => bool.TryParse(e.Value?.ToString(), out var b) && b
    };

    /// <summary>
    /// Zero shows as blank rather than "0.0". 12 shows as "12.0".
    /// </summary>
    private static string HoursTotal(decimal hours) => hours == 0 ? string.Empty : hours.ToString("0.0");

    private Task SetResale(IBid bid, bool value)
    {
        bid.resale = value;
        return Edited();
    }

    private Task SetBidRound(IBid bid, bool value)
    {
        bid.RoundPrice = value;
        // The view model is told only after the flag is set, so it sees the new value.
        VM.RoundPriceChanged();
        return Edited();
    }

    private Task SetDifficulty(IBidPrice price, ChangeEventArgs e)
    {
        if (!double.TryParse(Text(e), out var value)) return Task.CompletedTask;
        return SetFlag(() => price.difficulty = value);
    }

    private Task SetGalv(IGalvanized item, AUTO value) => SetFlag(() => item.Galvanized = value);

    private Task SetGroupQuan(IBidGroup group, ChangeEventArgs e)
    {
        if (!int.TryParse(Text(e), out var value)) return Task.CompletedTask;
        return SetFlag(() => group.quan = value);
    }

    private Task SetPartQuan(IBidPart part, ChangeEventArgs e)
    {
        if (!int.TryParse(Text(e), out var value)) return Task.CompletedTask;
        return SetFlag(() => part.quanPer = value);
    }

    private Task SetLength(IBidPart part, ChangeEventArgs e)
    {
        // Lengths go through the takeoff parser rather than a plain numeric parse.
        if (!BidTakeoffFormat.TryParseLength(Text(e), out var value)) return Task.CompletedTask;
        return SetFlag(() => part.length = value);
    }

    private Task SetCost(IBidPart part, ChangeEventArgs e)
    {
        if (!decimal.TryParse(Text(e), out var value)) return Task.CompletedTask;
        return SetFlag(() => part.SetCostPer(value));
    }

    private Task SetPer(IBidPart part, ChangeEventArgs e)
    {
        if (!Enum.TryParse(Text(e), out costdesig value)) return Task.CompletedTask;
        return SetFlag(() => part.SetCostDesig(value));
    }

    /// <summary>
    /// The assignment runs before OnEdited fires, so the parent sees the updated value.
    /// </summary>
    private Task SetFlag(Action assign)
    {
        assign();
        return Edited();
    }

    private Task Edited() => OnEdited.InvokeAsync();

    /// <summary>
    /// Items that supply a display price show it. Every other item falls back to its grand total.
    /// Both are formatted as currency in the current culture.
    /// </summary>
    private static string PriceText(IBidItem item)
        => item is IDisplayPrice display ? display.DisplayPrice.ToString("C") : item.grandtotal.ToString("C");
}
