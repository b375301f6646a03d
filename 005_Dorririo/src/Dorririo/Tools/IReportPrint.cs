/*
 * Report contract with settable PrintData and DefaultPath, and awaitable design, preview, print
 * and PDF-save actions.
 */
namespace DorriRio.Tools
{
    using System.Threading.Tasks;

    public interface IReportPrint
    {
        object? PrintData { get; set; }

        string DefaultPath { get; set; }

        Task Design();

        Task Preview();

        Task Print();

        Task SaveToPdf();
    }
}
