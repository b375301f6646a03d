/*
 * Keeps an hours value and its overtime form in step on an object that raises PropertyChanged.
 * OTProcessor watches three property names: a change to hours or hours type calls ChangeHoursOT,
 * and a change to the overtime property calls ChangeHours and then ChangeHoursType. HoursOT and
 * MinutesOT are read-only pairs of an amount and a HoursType.
 */
using System;




namespace Cards.Documents {
	public class HoursOT {
		private readonly HoursType _hoursType;
		private readonly decimal _hours;
		public HoursOT(decimal hours, HoursType t) {
			_hours = hours;
			_hoursType = t;
		}
		public decimal Hours { get => _hours; }
		public HoursType HoursType { get => _hoursType; }
	}
	public class OTProcessor {
		private System.ComponentModel.INotifyPropertyChanged _obj;
		private String _hoursProp, _hoursTypeProp,_hoursOTProp;
		public OTProcessor(System.ComponentModel.INotifyPropertyChanged obj, String HoursProp,String HoursTypeProp,String HoursOTProp) {
			_obj = obj;
			obj.PropertyChanged += propchanged;
			_hoursProp = HoursProp;
			_hoursOTProp = HoursOTProp;
			_hoursTypeProp = HoursTypeProp;
		}
		/// <summary>
		/// Names the property whose change events are ignored while a callback runs, so the write a
		/// callback makes does not trigger the opposite callback in turn.
		/// </summary>
		private String blockedprop = null;
		private void propchanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			if (blockedprop == e.PropertyName) return;
			if (_hoursProp == e.PropertyName) {
				blockedprop = _hoursOTProp;
				ChangeHoursOT?.Invoke();
				blockedprop = null;
				return;
			}
			if (_hoursTypeProp == e.PropertyName) {
				blockedprop = _hoursOTProp;
				ChangeHoursOT?.Invoke();
				blockedprop = null;
				return;
			}
			if (_hoursOTProp == e.PropertyName) {
				blockedprop = _hoursProp;
				ChangeHours?.Invoke();
				// Hours is written first, then hours type, and each step blocks only the property
				// that it writes.
				blockedprop = _hoursTypeProp;
				ChangeHoursType?.Invoke();
				blockedprop = null;
				return;
			}

		}
		public Action ChangeHours { get; set; }
		public Action ChangeHoursType { get; set; }
		public Action ChangeHoursOT { get; set; }
	}
	public class MinutesOT {
		private readonly HoursType _hoursType;
		private readonly decimal _minutes;
		public MinutesOT(decimal min, HoursType t) {
			_minutes = min;
			_hoursType = t;
		}
		public decimal Minutes { get => _minutes; }
		public HoursType HoursType { get => _hoursType; }
	}
}
