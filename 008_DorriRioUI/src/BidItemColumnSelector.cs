/*
 * Maps a bid item to the column fragment for its runtime type; each fragment renders nothing until
 * a host sets it.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;

namespace Dorririo.UI;

public class BidItemColumnSelector : ComponentBase
{
    public RenderFragment SelectColumns(object value)
    {
        // Arms match in order, so an object implementing several of these interfaces gets the
        // first; null or unknown types render nothing.
        RenderFragment result = value switch
        {
            IBidPart _ => Parts,
            IBidGroup _ => Groups,
            IBidPrice _ => Prices,
            IBid _ => Bids,
            IBidNest _ => Nest,
            IBidItemLink _ => Link,
            _ => _ => { },
        };

        return result;
    }

    public RenderFragment Empty => _ => { };
    public RenderFragment Parts { get; set; } = _ => { };
    public RenderFragment Groups { get; set; } = _ => { };
    public RenderFragment Prices { get; set; } = _ => { };
    public RenderFragment Bids { get; set; } = _ => { };
    public RenderFragment Nest { get; set; } = _ => { };
    public RenderFragment Link { get; set; } = _ => { };
}
