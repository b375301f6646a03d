/*
 * Cell editor that renders a combo box over the Items list and binds its selected value to
 * Context.TempValue. SearchFunc falls back to a built-in search over Items when none is set. That
 * search can filter by the text StringFunc gives each item. Tab commits, Escape cancels, and other
 * keys go to the base handler.
 */
using System.Collections;

using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Calteto.Blazor.Tools;

namespace Calteto.Blazor;

public class TCellComboEditor : TCellEditorBase
{
    private Func<String, Task<IList>> _search;

    [Parameter]
    public Func<String, Task<IList>> SearchFunc
    {
        // Reading never yields null, because an unset or null callback is replaced by
        // DefaultSearch.
        get => _search ?? DefaultSearch;
        set => _search = value;
    }

    [Parameter]
    public Boolean FilterResults { get; set; }

    private Task<IList> DefaultSearch(String filter)
    {
        // Without FilterResults the whole Items list is returned, whatever the filter holds.
        if (FilterResults)
        {
            // Null or empty Items give a new empty list rather than Items itself.
            if (Items == null || !Items.Cast<Object>().Any())
            {
                return Task.FromResult<IList>(new List<Object>());
            }

            // A null filter returns Items unfiltered.
            if (filter == null)
            {
                return Task.FromResult(Items);
            }

            // Each item is turned into text with StringFunc and kept when NaturalContains matches
            // the filter. The matches go into a new list, so Items is left unchanged.
            return Task.FromResult<IList>(Items.Cast<Object>().Where(i => StringFunc(i).NaturalContains(filter)).ToList());
        }

        return Task.FromResult(Items);
    }

    [Parameter]
    public IList Items { get; set; } = new List<object>();

    /// <summary>
    /// By default an item's text is its ToString result, or an empty string for null.
    /// </summary>
    [Parameter]
    public Func<Object, String> StringFunc { get; set; } = s => s?.ToString() ?? String.Empty;

    protected override void keydown(KeyboardEventArgs args)
    {
        if (args.Key == "Tab")
        {
            Context.EndEdit(true);
        }
        else if (args.Key == "Escape")
        {
            Context.EndEdit(false);
        }
        else
        {
            base.keydown(args);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<TEditCombo>(0);
        __builder.AddComponentParameter(1, "Items", Items);
        __builder.AddComponentParameter(2, "StringFunc", StringFunc);
        __builder.AddComponentParameter(3, "OnBlur", EventCallback.Factory.Create(this, (FocusEventArgs __arg0) => blurred(__arg0)));
        __builder.AddComponentParameter(4, "OnFocus", EventCallback.Factory.Create(this, (FocusEventArgs __arg0) => focus(__arg0)));
        __builder.AddComponentParameter(5, "OnKeyDown", EventCallback.Factory.Create(this, (KeyboardEventArgs __arg0) => keydown(__arg0)));
        __builder.AddComponentParameter(6, "SelectedValue", Context.TempValue);
        // A selection is written straight into Context.TempValue, with no conversion.
        __builder.AddComponentParameter(7, "SelectedValueChanged", EventCallback.Factory.Create(this, EventCallback.Factory.CreateInferred(this, __value => Context.TempValue = __value, Context.TempValue)));
        __builder.CloseComponent();
    }
}
