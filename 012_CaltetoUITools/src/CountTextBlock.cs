/*
 * Shows the number of items in ItemsSource, recounting on the UI thread through Dispatcher.Invoke
 * whenever the base class refreshes.
 */
using System.Linq;

namespace Calteto.UI.Tools
{

    public class CountTextBlock : AggregateTextBlock
    {

        void RefreshOnUI()
        {
            Dispatcher.Invoke(UpdateCount);
        }

        public override void Refresh()
        {
            RefreshOnUI();
        }

        public CountTextBlock()
        {

        }
        void UpdateCount()
        {
            var items = ItemsSource;

            // OfType skips nulls, so a list of a, null, b shows 2.
            if (items != null)
                Text = $"{items.OfType<object>().Count()}";
        }
    }
}
