/*
 * Two editors and a helper. TEditAuto is an autocomplete cell editor: a text input and a result
 * list sit inside a TEditDropdown, and each keystroke reruns SearchFunc to refill the list.
 * Picking an item turns it into text through StringFunc or ToString. That text becomes both Value
 * and the shown text. Typed text is kept apart from Value until Enter, Tab or blur commits it, and
 * Escape reverts it. TEditCalendar draws a month grid built from Week rows, moves its date by
 * click or key, and raises ValueChanged on every change.
 */
using System.Collections;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor.Utilities;

namespace Calteto.Blazor;

public class TEditAuto : TEditorPopupBase
{
    /// <summary>
    /// Last item picked from the list. Focus clears it without the setter, so picking the same item
    /// again after refocusing still writes Value.
    /// </summary>
    private object? _selectedValue;

    private TEditList? tlist;

    /// <summary>
    /// The comparison is by reference, since both sides are object. A new item goes through
    /// SetValue, which updates Value and the shown text.
    /// </summary>
    private object? SelectedValue
    {
        get => _selectedValue;
        set
        {
            if(_selectedValue == value) return;
            _selectedValue = value;
            SetValue(_selectedValue);
        }
    }

    /// <summary>
    /// Text in the input. It can differ from Value while typing; Enter, Tab or blur copy it into
    /// Value, and Escape copies Value back.
    /// </summary>
    private string? StringValue { get; set; }

    /// <summary>
    /// A new Value, from the parent or committed here, also becomes the text shown.
    /// </summary>
    protected override void HandleValueChanged(string value)
    {
        StringValue = value;
        base.HandleValueChanged(value);
    }

    /// <summary>
    /// Optional item-to-text converter, used for the committed text and for every list row alike.
    /// </summary>
    [Parameter]
    public Func<object?, string>? StringFunc { get; set; }


    /// <summary>
    /// With StringFunc = p =&gt; p.Name, picking an item whose Name is "Ann" sets Value and
    /// StringValue to "Ann". A null item skips StringFunc and sets both to null.
    /// </summary>
    private void SetValue(object? obj)
    {
        if (StringFunc is not null && obj is not null)
        {
            StringValue = Value = StringFunc.Invoke(obj);
            return;
        }

        StringValue = Value = obj?.ToString();
    }

    /// <summary>
    /// Arrow keys move the highlight through the TEditList captured during rendering. Every key is
    /// then passed to the base handler after this component's own handling.
    /// </summary>
    protected async override Task keydown(KeyboardEventArgs e)
    {
        if(e.Key == "ArrowDown")
        {
            tlist!.SelectNextItem();
        }
        else if(e.Key == "ArrowUp")
        {
            tlist!.SelectPreviousItem();
        }
        else if (e.Key == "Enter" || e.Key == "Tab")
        {
            Value = StringValue;
        }
        else if(e.Key == "Escape")
        {
            StringValue = Value;
        }
        await base.keydown(e);
    }

    /// <summary>
    /// Loads results filtered by the current Value before the base focus handling runs.
    /// </summary>
    protected async override Task focus(FocusEventArgs e)
    {
        _selectedValue = null;
        await UpdateSearchItems(Value);
        await base.focus(e);
    }

    /// <summary>
    /// Input and list both route blur here, so leaving either one keeps the typed text as Value
    /// even when it matches no item.
    /// </summary>
    protected override Task blurred(FocusEventArgs e)
    {
        Value = StringValue;
        return base.blurred(e);
    }

    /// <summary>
    /// Runs the search with the raw input text first, then stores that text as shown text without
    /// touching Value.
    /// </summary>
    protected async override Task input(ChangeEventArgs e)
    {
        await UpdateSearchItems(e.Value?.ToString());
        StringValue = e.Value?.ToString();
        await base.input(e);
    }

    /// <summary>
    /// Materializes the results into a List for the list's Items and asks for a rerender. The
    /// default SearchFunc leaves the list empty.
    /// </summary>
    private async Task UpdateSearchItems(string? filter)
    {
        SearchItems = (await SearchFunc!.Invoke(filter)).ToList();
        StateHasChanged();
    }

    /// <summary>
    /// The references captured here for the input, list and popup are the ones the key and focus
    /// handlers work through.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TEditDropdown>(0);
        builder.AddComponentParameter(1, "IsOpen", IsOpen);
        builder.AddComponentParameter(2, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, IsOpenChanged));
        builder.AddComponentParameter(3, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, keydown));
        builder.AddAttribute(4, "Content", (RenderFragment<ICellContext>)(context => content =>
        {
            content.OpenComponent<TEditInput>(5);
            content.AddComponentParameter(6, "Value", StringValue);
            content.AddComponentParameter(7, "OnFocus", EventCallback.Factory.Create<FocusEventArgs>(this, focus));
            content.AddComponentParameter(8, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, blurred));
            // Typing updates only the shown text. Value changes on commit keys, blur or a
            // selection.
            content.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, value => StringValue = value));
            content.AddComponentParameter(10, "OnInput", EventCallback.Factory.Create<ChangeEventArgs>(this, input));
            content.AddComponentReferenceCapture(11, value => tinput = (TEditInput)value);
            content.CloseComponent();
        }));
        builder.AddAttribute(12, "DropdownContent", (RenderFragment<ICellContext>)(context => dropdown =>
        {
            dropdown.OpenComponent<TEditList>(13);
            dropdown.AddComponentParameter(14, "Items", SearchItems);
            dropdown.AddComponentParameter(15, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, blurred));
            // Passes false, so list navigation here comes from the SelectNextItem and
            // SelectPreviousItem calls in keydown.
            dropdown.AddComponentParameter(16, "ProcessKeyDown", false);
            dropdown.AddComponentParameter(17, "SelectedItem", SelectedValue);
            // A pick goes through the SelectedValue setter, which writes Value and the text.
            dropdown.AddComponentParameter(18, "SelectedItemChanged", EventCallback.Factory.Create<object>(this, value => { SelectedValue = value; }));
            dropdown.AddAttribute(19, "ItemTemplate", (RenderFragment<object>)(item => itemBuilder =>
            {
                // Each row shows the same text that selecting it would commit: StringFunc's
                // result, or the item rendered as content.
                if (StringFunc is not null)
                {
                    itemBuilder.OpenElement(20, "div");
                    itemBuilder.AddContent(21, StringFunc.Invoke(item));
                    itemBuilder.CloseElement();
                }
                else
                {
                    itemBuilder.OpenElement(22, "div");
                    itemBuilder.AddContent(23, item);
                    itemBuilder.CloseElement();
                }
            }));
            dropdown.AddComponentReferenceCapture(24, value => tlist = (TEditList)value);
            dropdown.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(25, value => tpopup = (TEditDropdown)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Called with the input text, or with the current Value on focus, and returns the candidate
    /// items.
    /// </summary>
    [Parameter]
    public Func<string, Task<IEnumerable<object>>> SearchFunc { get; set; } = s => Task.FromResult(Enumerable.Empty<object>());

    private IList SearchItems { get; set; } = new List<object>();

}

/// <summary>
/// Header buttons move only the shown month. Clicks, keys and the Value parameter change the date,
/// and each change raises ValueChanged.
/// </summary>
public class TEditCalendar : ComponentBase
{
    private Microsoft.AspNetCore.Components.ElementReference container;

    /// <summary>
    /// Columns start on Sunday, as every row built by GetWeeks does.
    /// </summary>
    private static readonly string[] WeekDays = ["Su", "Mo", "Tu", "We", "Th", "Fr", "Sa"];

    /// <summary>
    /// Every cell gets the base class; the day equal to CurrentDate adds tcurrentday, and days
    /// outside the shown month add tnotcurrentmonth.
    /// </summary>
    private string GetClass(bool currentMonth, bool currentDate)
    {
        return new CssBuilder()
         .AddClass("teditcalendarday")
         .AddClass("tcurrentday", currentDate)
         .AddClass("tnotcurrentmonth", currentMonth == false)
         .Build();
    }

    /// <summary>
    /// Uses a JS check so that blur to an element inside the container, such as a header button, is
    /// ignored. OnBlur fires only when focus leaves the calendar.
    /// </summary>
    private async Task blurred(FocusEventArgs e)
    {
        if (await jsi.FocusedWithin(container))
        {
            return;
        }
        await OnBlur.InvokeAsync(e);
    }

    [Parameter]
    public EventCallback<FocusEventArgs> OnBlur { get; set; }

    /// <summary>
    /// Assigning the parameter runs SetDate, so a different value also moves the shown month and
    /// raises ValueChanged.
    /// </summary>
    [Parameter]
    public DateTime? Value
    {
        get => _value;
        set => SetDate(value);
    }

    private DateTime CurrentMonth { get; set; } = DateTime.Today;

    [Parameter]
    public EventCallback<DateTime?> ValueChanged { get; set; }

    /// <summary>
    /// A value on the 15th of a month sets CurrentMonth to the 1st of that month. With no value,
    /// CurrentMonth falls back to today, not normalized to the 1st.
    /// </summary>
    private void UpdateMonth()
    {
        if (_value is { } dt)
        {
            CurrentMonth = new(dt.Year, dt.Month, 1);
            return;
        }
        CurrentMonth = DateTime.Today;
    }

    /// <summary>
    /// Anchor for key moves and highlighting. With no Value, navigation starts from today at
    /// midnight.
    /// </summary>
    private DateTime CurrentDate => Value ?? DateTime.Today;

    private void PreviousMonth()
    {
        CurrentMonth = CurrentMonth.AddMonths(-1);
        StateHasChanged();
    }

    private void NextMonth()
    {
        CurrentMonth = CurrentMonth.AddMonths(1);
        StateHasChanged();
    }

    /// <summary>
    /// Replaces the whole value including the time and fires ValueChanged without awaiting it.
    /// </summary>
    private void SetDate(DateTime? date)
    {
        if (_value == date) return;
        _value = date;
        UpdateMonth();
        _ = ValueChanged.InvokeAsync(_value);
    }

    /// <summary>
    /// Used by clicks and keys. It keeps the current time of day and takes only the new date, so
    /// 10:30 moved by NextDay stays 10:30 on the next day. If either side is null, the new value is
    /// taken as is.
    /// </summary>
    private void UpdateDate(DateTime? date)
    {
        if (_value == date) return;
        if (date is { } d && _value is { } c)
        {
            // Seconds are the finest part carried over; milliseconds are not kept.
            _value = new(d.Year, d.Month, d.Day, c.Hour, c.Minute, c.Second);
        }
        else
        {
            _value = date;
        }
        UpdateMonth();
        _ = ValueChanged.InvokeAsync(_value);
    }

    /// <summary>
    /// When true, the calendar's own keydown handler does nothing, but ProcessKeyDown can still be
    /// called directly.
    /// </summary>
    [Parameter]
    public bool IgnoreKeyDown { get; set; } = false;

    private void keydown(KeyboardEventArgs e)
    {
        if (IgnoreKeyDown) return;
        ProcessKeyDown(e.Key);
    }

    /// <summary>
    /// With ignoreside true, ArrowLeft, ArrowRight, Home and End do nothing, while the vertical and
    /// page keys still move the date. Other keys are ignored.
    /// </summary>
    public void ProcessKeyDown(string key, bool ignoreside = false)
    {
        if (key == "ArrowLeft" && ignoreside == false)
        {
            PreviousDay();
        }
        else if (key == "ArrowRight" && ignoreside == false)
        {
            NextDay();
        }
        else if (key == "ArrowUp")
        {
            PreviousWeek();
        }
        else if (key == "ArrowDown")
        {
            NextWeek();
        }
        else if (key == "PageUp")
        {
            PreviousMonthDate();
        }
        else if (key == "PageDown")
        {
            NextMonthDate();
        }
        else if (key == "Home" && ignoreside == false)
        {
            FirstOfTheMonth();
        }
        else if (key == "End" && ignoreside == false)
        {
            LastOfTheMonth();
        }
    }

    private void LastOfTheMonth()
    {
        UpdateDate(CurrentDate.LastOfTheMonth());
    }

    private void FirstOfTheMonth()
    {
        UpdateDate(CurrentDate.FirstOfTheMonth());
    }

    /// <summary>
    /// AddMonths clamps the day when the target month is shorter, so the 31st becomes the 30th or
    /// the last day of February.
    /// </summary>
    private void NextMonthDate()
    {
        UpdateDate(CurrentDate.AddMonths(1));
    }

    private void PreviousMonthDate()
    {
        UpdateDate(CurrentDate.AddMonths(-1));
    }

    private void NextWeek()
    {
        UpdateDate(CurrentDate.AddDays(7));
    }

    private void PreviousWeek()
    {
        UpdateDate(CurrentDate.AddDays(-7));
    }

    private void NextDay()
    {
        UpdateDate(CurrentDate.AddDays(1));
    }

    private void PreviousDay()
    {
        UpdateDate(CurrentDate.AddDays(-1));
    }

    /// <summary>
    /// Starts at the current time, so the calendar shows now as selected until a Value arrives.
    /// </summary>
    private DateTime? _value = DateTime.Now;

    private string Month => CurrentMonth.ToString("MMMM");

    private string Year => CurrentMonth.ToString("yyyy");

    private IEnumerable<Week> Weeks => GetWeeks(CurrentMonth);

    public ElementReference? ERef => container;

    /// <summary>
    /// The first row starts the day after PreviousSaturday of the 1st. The loop makes at least five
    /// rows and adds a sixth while the next row's Sunday is still in the month.
    /// </summary>
    private IEnumerable<Week> GetWeeks(DateTime date)
    {
        DateTime firstOfMonth = new(date.Year, date.Month, 1);

        DateTime sunday = firstOfMonth.PreviousSaturday().AddDays(1);

        yield return new(sunday, firstOfMonth, CurrentDate);

        for (int i = 0; i < 4 || sunday.AddDays(7).Month == firstOfMonth.Month; i++)
        {
            sunday = sunday.AddDays(7);
            yield return new(sunday, date, CurrentDate);
        }
    }

    [Inject]
    private CaltetoJsInterop jsi { get; set; } = null!;

    /// <summary>
    /// tabindex 0 makes the container focusable so it receives keydown and blur.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "teditcalendar");
        builder.AddAttribute(2, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, blurred));
        builder.AddAttribute(3, "tabindex", "0");
        builder.AddAttribute(4, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, keydown));
        builder.AddElementReferenceCapture(5, value => container = value);

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "teditcalendar-header");
        builder.OpenElement(8, "button");
        builder.AddAttribute(9, "class", "editcaledar-button");
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousMonth));
        builder.AddMarkupContent(11, "&lt");
        builder.CloseElement();
        builder.OpenElement(13, "span");
        builder.AddContent(14, Month);
        builder.CloseElement();
        builder.OpenElement(16, "span");
        builder.AddContent(17, Year);
        builder.CloseElement();
        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "class", "teditcaledar-button");
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextMonth));
        builder.AddMarkupContent(22, "&gt");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "teditcalendar-row");
        foreach (string day in WeekDays)
        {
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "teditcalendardayofweek");
            builder.AddContent(28, day);
            builder.CloseElement();
        }
        builder.CloseElement();

        foreach (Week week in Weeks)
        {
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "teditcalendar-row");
            for (int i = 0; i < 7; i++)
            {
                // Copies the loop variable so each click lambda keeps its own column instead of
                // the final value of i.
                int index = i;
                builder.OpenElement(31, "span");
                builder.AddAttribute(32, "class", GetClass(week.CurrentMonth(index), week.CurrentDate(index)));
                builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdateDate(week.Date(index))));
                builder.AddContent(34, week.Days[index]);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}

/// <summary>
/// One row of seven consecutive days from firstday. currentMonth decides which days count as
/// in-month, and currentDate decides which day is highlighted.
/// </summary>
public class Week(DateTime firstday, DateTime currentMonth, DateTime currentDate)
{
    private DateTime first = firstday;

    private DateTime _current = currentDate;
    private DateTime _month = currentMonth;

    /// <summary>
    /// Day-of-month labels; a row starting on the 29th of a 30-day month reads 29, 30, 1, 2, 3, 4,
    /// 5.
    /// </summary>
    public string[] Days { get; set; } = Enumerable.Range(0, 7).Select(i => firstday.AddDays(i).Day.ToString()).ToArray();

    public bool CurrentDate(int i) => first.AddDays(i).Date == _current.Date;

    public DateTime Date(int i) => first.AddDays(i).Date;

    /// <summary>
    /// Compares month numbers only, which is enough to split the shown month from its neighbours
    /// within one grid.
    /// </summary>
    public bool CurrentMonth(int i) => first.AddDays(i).Month == _month.Month;
}
