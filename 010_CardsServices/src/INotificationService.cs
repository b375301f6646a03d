/*
 * Reads recent notifications and marks the given ids read or unread, each call returning a list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cards.Documents;

namespace Cards.Services
{
    public interface INotificationService
    {
        Task<IReadOnlyList<CardsNotification>> Last100();
        Task<IReadOnlyList<CardsNotification>> SetRead(IEnumerable<string> ids, bool read);
    }
}
