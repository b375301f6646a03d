/*
 * An employee subtype marked ITemplate that repeats employee's sync groups and adds no members.
 */
using Calteto.Documents;

namespace Cards.Documents
{
   [SyncGroup("Timecards", true)]
   [SyncGroup("TimeTickets", true)]
   [SyncGroup("Employees", true)]
   public class template : employee, ITemplate
   {
   }
}
