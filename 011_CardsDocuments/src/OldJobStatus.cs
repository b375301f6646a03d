/*
 * Plain sequential status values 0 to 7. They do not match JobStatus, where DETAIL is 2 rather
 * than 1.
 */
namespace Cards.Documents
{
    public enum OldJobStatus
    {
        HOLD, DETAIL, APPROVAL, FABRICATE, COMPLETED, CANCELED, NEW, FIELD
    }
}
