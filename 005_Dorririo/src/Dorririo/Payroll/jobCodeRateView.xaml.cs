/*
 * Lets containing controls add or remove job code rates without this view handling it: its two
 * button handlers raise the bubbling routed events Add and Remove registered on JobCodeRateView.
 * Both carry the view's DataContext as Item, and Remove also carries the rows selected in
 * rateGrid, so a handler higher in the visual tree can act on the record that owns the rates.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Cards.Documents;
namespace DorriRio.Payroll
{
    /// <summary>
    /// Interaction logic for JobCodeRateView.xaml
    /// </summary>
	public partial class JobCodeRateView
	{
		public JobCodeRateView()
		{
			// Required to initialize variables
			InitializeComponent();
		}

        /// <summary>
        /// Bubble routing lets any ancestor attach a handler, for example through the Remove CLR
        /// event below, which only forwards to AddHandler and RemoveHandler.
        /// </summary>
        public static readonly RoutedEvent RemoveEvent = EventManager.RegisterRoutedEvent("Remove", RoutingStrategy.Bubble, typeof(RemoveEventHandler), typeof(JobCodeRateView));

        public event RemoveEventHandler Remove
        {
            add { AddHandler(RemoveEvent, value); }
            remove { RemoveHandler(RemoveEvent, value); }
        }

        protected virtual void RaiseRemoveEvent(IEnumerable<object> items)
        {
            RemoveEventArgs args = new RemoveEventArgs(RemoveEvent, this, DataContext, items);
            RaiseEvent(args);
        }

        public static readonly RoutedEvent AddEvent = EventManager.RegisterRoutedEvent("Add", RoutingStrategy.Bubble, typeof(AddEventHandler), typeof(JobCodeRateView));

        public event AddEventHandler Add
        {
            add { AddHandler(AddEvent, value); }
            remove { RemoveHandler(AddEvent, value); }
        }

        protected virtual void RaiseAddEvent()
        {
            var args = new AddEventArgs(AddEvent, this, DataContext);
            RaiseEvent(args);
        }

        private void AddRate_Click(object sender, RoutedEventArgs e)
        {
            RaiseAddEvent();
        }

        private void RemoveRates_Click(object sender, RoutedEventArgs e)
        {
            // ToList copies the current selection, so the list handed to handlers does not change
            // if the grid selection changes while they remove rows.
            RaiseRemoveEvent(rateGrid.Selection.ToList());
        }
    }
    #region Event args

	#region RemoveEventHandler
	public delegate void RemoveEventHandler(object sender, RemoveEventArgs e);
    public class RemoveEventArgs : RoutedEventArgs
	{
        private IEnumerable<object> _items;
        private object _item;
        /// <summary>
        /// Item is the owner of the rates, the view's DataContext, and Items the rows to remove;
        /// both are stored exactly as given.
        /// </summary>
        public RemoveEventArgs(RoutedEvent e, object sender, object item, IEnumerable<object> items) : base(e, sender)
		{
            _item = item;
            _items = items;
        }
        public IEnumerable<object> Items { get { return _items; } }
        public object Item { get { return _item; } }
    }
    #endregion RemoveEventHandler

    #region AddEventHandler
    public delegate void AddEventHandler(object sender, AddEventArgs e);
    public class AddEventArgs : RoutedEventArgs
    {
        private object _item;
        public AddEventArgs(RoutedEvent e, object sender, object item) : base(e, sender)
        {
            _item = item;
        }

        public object Item { get { return _item; } }
    }
    #endregion AddEventHandler
    #endregion Event args
}
