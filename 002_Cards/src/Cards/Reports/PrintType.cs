/*
 * Names five report output modes: print, preview, design, PDF or a separate preview window.
 */
namespace Cards.Reports
{
    public enum PrintType
    {
        Print, Preview, Design, Pdf, PreviewWindow
    }
}
