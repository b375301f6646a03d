/*
 * Wraps a dense MudSelect over the AUTO enum so a parent can two-way bind Value and ValueChanged.
 * The inner select reports each pick straight through the parent's callback, and the option list
 * is rebuilt from the enum on every render.
 */
using System;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace DorriRio.Blazor.Bids;

/// <summary>
/// Picks an <see cref="AUTO"/> value (blank for Auto, Yes, No), as the galvanized field of a price
/// or group.
/// </summary>
public class AutoSelect : ComponentBase
{
    [Parameter] public AUTO Value { get; set; }

    [Parameter] public EventCallback<AUTO> ValueChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSelect<AUTO>>(0);
        builder.AddComponentParameter(1, "Value", Value);
        builder.AddComponentParameter(2, "ValueChanged", ValueChanged);
        builder.AddComponentParameter(3, "Dense", true);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(options =>
        {
            // Every AUTO member becomes an option, so a member added to the enum shows up here
            // without further changes.
            foreach (var option in Enum.GetValues<AUTO>())
            {
                options.OpenComponent<MudSelectItem<AUTO>>(0);
                options.AddComponentParameter(1, "Value", option);
                // AUTO.AUTO reads "Auto" and YES reads "Yes"; any other member falls through to
                // "No".
                options.AddComponentParameter(2, "ChildContent",
                    (RenderFragment)(content => content.AddContent(0, option == AUTO.AUTO ? "Auto" : option == AUTO.YES ? "Yes" : "No")));
                options.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }
}
