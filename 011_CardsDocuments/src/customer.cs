/*
 * Makes a customer a prospect tagged with the Customers sync group, convertible implicitly to a
 * customerRecord built from its id, name, nickname and address.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents
{
    [SyncGroup("Customers", true)]
    public class customer : prospect
    {
        public customer() : base()
        {
        }
        public static implicit operator customerRecord(customer c)
        {
            return new customerRecord(c.Id, c.name, c.nickname, c.Address);
        }
    }
}
