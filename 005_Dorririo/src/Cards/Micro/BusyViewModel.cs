/*
 * Tracks busy state as a nesting count, so overlapping operations keep a view model busy until the
 * last one ends. AddBusy and RemoveBusy go through IsCounter's ++ and --. These raise
 * notifications and the callback only on the 0→1 and 1→0 transitions. The callback raises IsBusy
 * and NotBusy and calls the BusyChanged hook. Each AddBusy should be matched by one RemoveBusy.
 */
using System;
using System.Collections.Generic;
using Calteto.Documents;
using Calteto.Repository;

namespace Cards.Micro
{
    public abstract class BusyViewModel : CloseViewModel, IBusy
    {
        IsCounter busyCounter;

        string _busyText = string.Empty;

        public BusyViewModel(ILocator loc) : base(loc)
        {
			busyCounter = new IsCounter(DoBusyChanged);
        }

        protected void AddBusy()
		{
			busyCounter++;
		}

		protected void RemoveBusy()
		{
			busyCounter--;
		}

        void DoBusyChanged()
		{
			RaisePropertyChanged(nameof(IsBusy));
			RaisePropertyChanged(nameof(NotBusy));
			BusyChanged();
        }

		protected virtual void BusyChanged()
		{
		}

		public bool IsBusy => busyCounter;

		public string BusyText
		{
			get { return _busyText; }
			set { Set(ref _busyText, value); }
		}

		public bool NotBusy => !IsBusy;
    }


    /// <summary>
    /// Remove at zero does nothing, so the count never goes negative. For example, Add, Add, Remove
    /// leaves it active, with one notification so far.
    /// </summary>
    public class IsCounter: PropertyChangedBase
	{
        public bool IsActive => _counter > 0;


        public bool NotActive => !IsActive;

        int _counter = 0;

		public IsCounter(){}

        public IsCounter(Action valueChanged)
        {
			ValueChanged = valueChanged;
        }

        public Action ValueChanged { get; set; }

		public void Add()
		{
			if (_counter <= 0)
			{
				++_counter;
				RaisePropertyChanged(nameof(IsActive));
				RaisePropertyChanged(nameof(NotActive));
				ValueChanged?.Invoke();
			}
			else
			{
				++_counter;
			}
		}

		protected void Remove()
		{
			if (_counter > 0)
			{
				--_counter;
				if (_counter == 0)
				{
					RaisePropertyChanged(nameof(IsActive));
					RaisePropertyChanged(nameof(NotActive));
					ValueChanged?.Invoke();
				}
			}
		}

		/// <summary>
		/// Both operators change and return the same instance, so busyCounter++ keeps the one
		/// counter and its callback.
		/// </summary>
		public static IsCounter operator++(IsCounter a)
		{
			a.Add();
			return a;
		}

        public static IsCounter operator --(IsCounter a)
        {
            a.Remove();
            return a;
        }

        /// <summary>
        /// Lets IsBusy return the counter directly as its active state.
        /// </summary>
        public static implicit operator bool(IsCounter a)
        {
			return a.IsActive;
        }
    }

}
