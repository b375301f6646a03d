/*
 * Hosts the merge picker. Three dependency properties carry the surviving customer, the customer
 * chosen to be absorbed and the list to choose from, so the XAML can bind to them and the calling
 * view model can read OldCustomer back after the dialog closes.
 */
using Cards.Documents;
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Jobs
{
    public partial class CustomerMergerView : UserControl
    {
        public CustomerMergerView()
        {
            InitializeComponent();
        }

        public business NewCustomer
        {
            get { return (business)GetValue(NewCustomerProperty); }
            set { SetValue(NewCustomerProperty, value); }
        }
        public static readonly DependencyProperty NewCustomerProperty =
            DependencyProperty.Register("NewCustomer", typeof(business), typeof(CustomerMergerView));



        /// <summary>
        /// Stays null until an entry is selected, and the caller treats null as nothing to merge.
        /// </summary>
        public business OldCustomer
        {
            get { return (business)GetValue(OldCustomerProperty); }
            set { SetValue(OldCustomerProperty, value); }
        }
        public static readonly DependencyProperty OldCustomerProperty =
            DependencyProperty.Register("OldCustomer", typeof(business), typeof(CustomerMergerView));


        public IEnumerable<business> Customers
        {
            get { return (IEnumerable<business>)GetValue(CustomersProperty); }
            set { SetValue(CustomersProperty, value); }
        }
        public static readonly DependencyProperty CustomersProperty =
            DependencyProperty.Register("Customers", typeof(IEnumerable<business>), typeof(CustomerMergerView));



    }
}
