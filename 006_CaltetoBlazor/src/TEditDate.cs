/*
 * A date editor that keeps DateValue and the text Value in step. Setting DateValue writes the
 * current culture's short date text, and typed text that parses to a different day sets DateValue.
 * Keys get the base handling first and are then forwarded to the popup calendar.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Calteto.Blazor
{
    public partial class TEditDate : TEditorPopupBase
    {
        private DateTime? dateval;

        [Parameter]
        public DateTime? DateValue
        {
            get { return dateval; }
            set
            {
                if (dateval == value) return;

                dateval = value;
                Value = dateval?.ToString("d");
                DateValueChanged.InvokeAsync(dateval);
            }
        }

        [Parameter]
        public EventCallback<DateTime?> DateValueChanged { get; set; }

        private TEditCalendar tcalendar;

        protected override async Task keydown(KeyboardEventArgs e)
        {
            await base.keydown(e);

            // The flag tells the calendar whether focus is in the text input rather than inside
            // the calendar.
            if (await jsi.FocusedWithin(tinput.ERef))
                tcalendar.ProcessKeyDown(e.Key, true);
            else
                tcalendar.ProcessKeyDown(e.Key, false);
        }

        protected override void HandleValueChanged(string value)
        {
            // The time of day is dropped, and text naming the current day again leaves DateValue
            // untouched.
            if (value != null && DateTime.TryParse(value, out var dt) && dt.Date != dateval?.Date)
                DateValue = new DateTime(dt.Year, dt.Month, dt.Day);
            
            base.HandleValueChanged(value);
        }
    }
}
