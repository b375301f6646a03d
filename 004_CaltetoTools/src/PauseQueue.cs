/*
 * Counts nested pauses: AddPause raises the count, and RemovePause lowers it and calls
 * CallWhenEmpty when it reaches zero.
 */
using System;

namespace Calteto.Tools
{
    public class PauseQueue
    {
        private int pausecount;
        public Action CallWhenEmpty { get; set; }
        public PauseQueue() { }

        public bool IsActive => pausecount > 0;

        public int AddPause()
        {
            pausecount++;
            return pausecount;
        }
        
        public void RemovePause()
        {
            // Calls made at zero do nothing, so the count never goes negative.
            if (IsActive)
            {
                pausecount--;
                RaiseCallWhenEmpty();
            }
        }

        private void RaiseCallWhenEmpty()
        {
            if (!IsActive)
            {
                CallWhenEmpty?.Invoke();
            }
        }
    }
}
