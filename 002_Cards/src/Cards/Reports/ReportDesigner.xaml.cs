/*
 * Hosts the report designer control in a WPF user control and subscribes the control's auto-save
 * event to a handler in this class when it is constructed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Stimulsoft.Report;

namespace Cards.Reports;

/// <summary>
/// Interaction logic for ReportDesigner.xaml
/// </summary>
public partial class ReportDesigner : UserControl
{

    public ReportDesigner()
    {
        InitializeComponent();
        designerControl.ProcessAutoSave += DesignerControlOnProcessAutoSave;
    }

    private void DesignerControlOnProcessAutoSave(object sender, EventArgs eventArgs)
    {

    }



}
