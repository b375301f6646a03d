// Stand-in for Stimulsoft.Report.Viewer.ParametersSubmitProcessingEventArgs (Stimulsoft Reports.Wpf): the
// arguments of the viewer's parameters-submit step; the desktop's handler takes it and reads nothing.
using System;

namespace Stimulsoft.Report.Viewer;

public class ParametersSubmitProcessingEventArgs : EventArgs
{
}
