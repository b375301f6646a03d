/*
 * Kinds of report parameter: date, date range, number, integer or text.
 */
namespace DorriRio.ReportView
{
    public enum ReportParameterType
    {
        DATE,
        DATERANGE,
        NUMBER,
        INTEGER,
        TEXT,
    }
}
