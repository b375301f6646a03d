/*
 * Shows one input control per report parameter. Setting Parameters rebuilds a stack panel, picking
 * a template by parameter type and giving each control its parameter as data context so the
 * template's bindings target that parameter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.ReportView
{
    /// <summary>
    /// Interaction logic for ReportParametersView.xaml
    /// </summary>
    public partial class ReportParametersView : UserControl
    {
        /// <summary>
        /// Defaults to an empty sequence, so a new view shows no inputs. The change callback runs
        /// only when a different collection is assigned, not when items are added to the current
        /// one.
        /// </summary>
        public static readonly DependencyProperty ParametersProperty = DependencyProperty.Register(
            nameof(Parameters), typeof(IEnumerable<ReportParameter>), typeof(ReportParametersView),
            new PropertyMetadata(Enumerable.Empty<ReportParameter>(), ParametersChanged));

        public ReportParametersView()
        {
            InitializeComponent();
        }

        public IEnumerable<ReportParameter> Parameters
        {
            get { return (IEnumerable<ReportParameter>)GetValue(ParametersProperty); }
            set { SetValue(ParametersProperty, value); }
        }

        private static void ParametersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null new value fails this type test, so clearing Parameters leaves the previous
            // controls on screen.
            if (d is ReportParametersView me)
            {
                if (e.NewValue is IEnumerable<ReportParameter> par)
                {
                    me.UpdateParameters(par);
                }
            }
        }

        private void UpdateParameters(IEnumerable<ReportParameter> par)
        {
            // Clearing first makes each assignment replace the panel's contents instead of
            // appending to them. The sequence is then enumerated once, in order.
            stackPanel.Children.Clear();
            foreach (var p in par)
            {
                FrameworkElement x = GetParameterView(p);
                stackPanel.Children.Add(x);
            }
        }

        private FrameworkElement GetParameterView(ReportParameter p)
        {

            // Any parameter type not listed here gets the text template.
            switch (p.ParameterType)
            {
                case ReportParameterType.DATERANGE:
                    return new DateRangeTemplate() { DataContext = p };
                case ReportParameterType.DATE:
                    return new DateTemplate() { DataContext = p };
                case ReportParameterType.NUMBER:
                    return new NumberTemplate() { DataContext = p };
                case ReportParameterType.INTEGER:
                    return new IntegerTemplate() { DataContext = p };
                default:
                    return new TextTemplate() { DataContext = p };
            }
        }
    }
}
