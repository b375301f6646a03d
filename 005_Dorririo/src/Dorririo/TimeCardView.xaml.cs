/*
 * Defines a WPF user control whose constructor just loads its XAML layout.
 */
namespace DorriRio {
    public partial class TimeCardView : System.Windows.Controls.UserControl {
        public TimeCardView() {
            InitializeComponent();
        }
    }
}
