/*
 * Report data kinds, from TIMECARD = 0 through PQR = 9.
 */
namespace Cards.Documents
{
    public enum ReportDataType
    {
        TIMECARD, LABOR, BID, BIDPROPOSAL, BIDSUMMARY, JOB, PO, WO, WPS, PQR
    }
}
