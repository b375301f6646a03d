/*
 * Result of changing a notification's read state: not found, not owned, unchanged or changed.
 */
namespace Cards.Documents
{
    public enum NotificationReadChange
    {
        NotFound,
        NotOwned,
        Unchanged,
        Changed
    }
}
