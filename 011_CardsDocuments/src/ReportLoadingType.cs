/*
 * Report loading mode, Automatic or Manual, valued 0 and 1.
 */
namespace Cards.Documents
{
    public enum ReportLoadingType
    {
        Automatic, Manual
    }
}
