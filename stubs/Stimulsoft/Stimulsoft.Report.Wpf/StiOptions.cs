// Stand-in for Stimulsoft.Report.StiOptions and the designer's save event arguments (Stimulsoft Reports):
// process-wide engine and designer settings.
namespace Stimulsoft.Report
{
    public static class StiOptions
    {
        public static class Engine
        {
            public static bool ForceLoadExtendedRichTextLibrary { get; set; } = true;

            public static class GlobalEvents
            {
                /// <summary>Raised by a designer when the user saves; the sender is the designer control.</summary>
                public static event EventHandler<Design.StiSavingObjectEventArgs>? SavingReportInDesigner;

                internal static void OnSavingReportInDesigner(object sender, Design.StiSavingObjectEventArgs e) =>
                    SavingReportInDesigner?.Invoke(sender, e);
            }
        }

        public static class Designer
        {
            public static bool DontAskSaveReport { get; set; }
            public static bool SaveReportWhenDontAskSaveReport { get; set; }
            public static bool AllowSaveStandaloneReport { get; set; }
        }
    }

    public enum StiExportFormat
    {
        Pdf,
    }
}

namespace Stimulsoft.Report.Design
{
    public class StiSavingObjectEventArgs : EventArgs
    {
        public StiSavingObjectEventArgs(bool saveAs) => SaveAs = saveAs;
        public bool SaveAs { get; }
    }
}
