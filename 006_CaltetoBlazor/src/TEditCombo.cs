/*
 * A combo editor: a text input over a dropdown list, with SelectedValue and the string Value kept
 * in step. Items are shown through StringFunc when it is set, otherwise through ToString. Arrow
 * keys move the list selection. Letter keys build a typeahead prefix that selects a matching item,
 * and a timer clears the prefix after half a second without typing. On focus, the selection is
 * worked out again from whatever text the input holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Calteto.Blazor.Tools;
using Calteto.Repository;

namespace Calteto.Blazor
{
    public partial class TEditCombo : TEditorPopupBase
    {
        [Parameter]
        public Func<object, string> StringFunc { get; set; }

        private object _selectedValue = null;

        [Parameter]
        public object SelectedValue
        {
            get { return _selectedValue; }
            set
            {
                // When the value is unchanged, only the input's text is refreshed, so assigning
                // the same value again raises no change event.
                if (_selectedValue.DefaultEquals(value))
                {
                    UpdateInputValue(value);
                    return;
                }

                _selectedValue = value;
                SetValue(_selectedValue);

                // Tells the parent binding first, then re-renders so the dropdown list shows the
                // new selection.
                SelectedValueChanged.InvokeAsync(_selectedValue);
                StateHasChanged();
            }
        }

        void UpdateInputValue(object value)
        {
            if (tinput != null)
                tinput.Value = this.ToString(value) ?? string.Empty;
        }

        [Parameter]
        public EventCallback<object> SelectedValueChanged { get; set; }

        void SetValue(object obj)
        {
            if (StringFunc != null && obj != null)
                Value = StringFunc(obj);
            else
                Value = obj?.ToString();
        }

        [Parameter]
        public IList Items { get; set; } = new List<object>();

        private TEditList tlist;

        /// <summary>
        /// The arrows step the list directly because the list is rendered with ProcessKeyDown
        /// false. Every key, including these, is then passed to the base handler.
        /// </summary>
        protected override async Task keydown(KeyboardEventArgs e)
        {
            if (e.Key == "ArrowDown")
                tlist.SelectNextItem();
            else if (e.Key == "ArrowUp")
                tlist.SelectPreviousItem();
            else if (IsLetter(e.Key))
            {
                // Letters add to the prefix, so typing "a" then "b" within 500 ms searches for
                // items starting with "ab".
                charinput += e.Key;
                ResetTimer();
                UpdateSelectedItem();
            }

            await base.keydown(e);
        }

        private string charinput = "";
        private string lastfilter = "";
        private Timer _timer;

        private void ResetTimer()
        {
            _timer?.Dispose();

            // One-shot timer that fires once after 500 ms and never repeats. Each letter replaces
            // it, which restarts the count. The callback runs off the render context, so the
            // re-render goes through InvokeAsync.
            _timer = new Timer(
                state =>
                {
                    charinput = "";

                    InvokeAsync(() => StateHasChanged());
                },
                null,
                500,
                Timeout.Infinite);
        }

        private bool IsLetter(string key)
        {
            // Only single-character letters count: "a" qualifies, while "1" or named keys such as
            // "Enter" do not.
            return key.Length == 1 && char.IsLetter(key[0]);
        }

        protected override async Task focus(FocusEventArgs e)
        {
            // If the text no longer matches the selected item, the selection becomes the first
            // item whose text equals it, or null when none does.
            if (!Value.DefaultEquals(ToString(SelectedValue)))
                SelectedValue = Items.FirstOrDefault(i => ToString(i).DefaultEquals(Value));

            await base.focus(e);
        }

        protected string ToString(object selectedvalue)
        {
            if (StringFunc != null && selectedvalue != null)
                return StringFunc(selectedvalue);
            return selectedvalue?.ToString();
        }

        protected override Task blurred(FocusEventArgs e)
        {
            return base.blurred(e);
        }

        private void UpdateSelectedItem()
        {
            string filter = charinput;

            object select = GetItem();
            // An item found for the prefix becomes the selection. When GetItem yields nothing,
            // both the selection and the prefix are cleared.
            if (select != null)
            {
                if (filter == charinput)
                    SelectedValue = select;
                else if (select.DefaultEquals(SelectedValue))
                {
                    Value = ToString(SelectedValue);
                    charinput = "";
                }
                else
                {
                    SelectedValue = select;
                    charinput = filter ?? "";
                }
            }
            else
            {
                SelectedValue = null;
                charinput = "";
            }

            // Searches Items with ItemMatch, passing the current selection as a further argument.
            object GetItem() => Items.FromItemOrDefault(
                ItemMatch,
                SelectedValue);

            bool ItemMatch(object item)
            {
                // Matches against the same display text the list shows, so what the user types
                // lines up with what they see.
                if (StringFunc != null && filter != null)
                    return StringFunc(item).NaturalStartsWith(filter);
                return item.ToString().NaturalStartsWith(filter);
            }
        }
    }
}
