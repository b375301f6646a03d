/*
 * Presents one DateTimeBox value as separate Time and Date properties, so one control can edit the
 * clock part and another the calendar part of the same value. Each setter keeps the other part of
 * the box's current value and writes back a merged DateTime. Any change the box reports raises
 * notifications for both properties, since either view may have moved.
 */
using DevExpress.Xpf.Editors;
using System;
using System.ComponentModel;
using System.Windows;

namespace Calteto.UI.Tools {
    public class DateTimeEditor: INotifyPropertyChanged {
        private DateTimeBox _box;

        public DateTimeEditor(DateTimeBox box) {
            _box = box;
            _box.PropertyChanged += DateTimeBox_PropertyChanged;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// The getter returns the whole DateValue, date included; only the setter is limited to the
        /// clock part.
        /// </summary>
        public DateTime? Time {
            get {
                return _box.DateValue;
            }
            set {
                if (!value.HasValue) return;
                // A null input is ignored. An empty box takes today's date, as DateTimeBox.SetTime
                // does. Example: box at 09:15:30, Time set to 14:05 gives the same day at
                // 14:05:00. Milliseconds are dropped.
                var existing = _box.DateValue ?? DateTime.Now;
                var v = value.Value;
                _box.DateValue = new DateTime(existing.Year, existing.Month, existing.Day, v.Hour, v.Minute, v.Second);
                OnPropertyChanged("Time");
            }
        }

        public DateTime? Date {
            get {
                return _box.DateValue;
            }
            set {
                if (!value.HasValue) return;
                // An empty box takes midnight today, so setting a date on an empty box gives that
                // day at 00:00:00; milliseconds of an existing value are dropped.
                var existing = _box.DateValue ?? DateTime.Today;
                var v = value.Value;
                _box.DateValue = new DateTime(v.Year, v.Month, v.Day, existing.Hour, existing.Minute, existing.Second);
                OnPropertyChanged("Date");
            }
        }


        private void DateTimeBox_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            OnPropertyChanged("Time");
            OnPropertyChanged("Date");
        }

        private void OnPropertyChanged(string Property) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Property));
        }
    }
}
