/*
 * Counts nested busy periods so IsBusy stays true until each AddBusy is matched by a RemoveBusy.
 */
using Calteto.Documents;

namespace Cards.Documents
{
    public class Busyfier: PropertyChangedBase
    {
        int busyCounter;
        public void AddBusy()
        {
            busyCounter++;
            RaisePropertyChanged(nameof(IsBusy));
            RaisePropertyChanged(nameof(NotBusy));
            BusyChanged();
        }
        public void RemoveBusy()
        {
            // Extra removals are ignored, so the count never drops below zero; two AddBusy calls
            // then one RemoveBusy leave 1 and IsBusy true.
            if (busyCounter > 0)
            {
                busyCounter--;
                RaisePropertyChanged(nameof(IsBusy));
                RaisePropertyChanged(nameof(NotBusy));
                BusyChanged();
            }
        }

        /// <summary>
        /// Subclass hook, called after both property notifications.
        /// </summary>
        protected virtual void BusyChanged()
        {
        }

        public bool IsBusy => busyCounter > 0;
        public bool NotBusy => !IsBusy;

    }
}
