/*
 * Makes a vender a prospect tagged with the Vendors sync group, convertible implicitly to a
 * vendorRecord with its id, name, nickname and address.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents
{
    [SyncGroup("Vendors", true)]
    public class vender : prospect
    {
        public static implicit operator vendorRecord(vender v)
        {
            return new vendorRecord(v.Id, v.name, v.nickname, v.Address);
        }
    }
}
