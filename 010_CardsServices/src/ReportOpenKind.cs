/*
 * Four ways of opening a report, from Preview through Design.
 */
namespace Cards.Services
{
    public enum ReportOpenKind
    {
        Preview, Print, Pdf, Design
    }
}
