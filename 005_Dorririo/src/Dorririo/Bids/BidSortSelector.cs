/*
 * Sorts bid rows by translating a grid column name into the property name used on the row being
 * compared, then handing off to the default selector. There are separate tables for bidPart,
 * bidGroup and bidPrice rows. Whenever the lookup yields null, the raw column name is passed
 * through unchanged.
 */
using Cards.Documents;
using Calteto.Tools;

namespace DorriRio.Bids;

public class BidSortSelector : Calteto.UI.Tools.DefaultSortSelector
{
    /// <summary>
    /// For part rows, some columns read differently named properties, e.g. sorting "shophours"
    /// compares minPer and "description" compares mark.
    /// </summary>
    private IDictionary<string, string> partMappings = new Dictionary<string, string>()
    {
        {"sortNumber","sortNumber" },
        {"description","mark" },
        {"quan", "quanPer" },
        {"type", "type" },
        {"size", "size" },
        {"grade", "grade" },
        {"length", "length" },
        {"fieldhours", "fieldMinPer" },
        {"shophours", "minPer" },
        {"costper", "costper" },
        {"costdesig", "costdesig" },
        {"totalcost", "totalcost" },
        {"grandtotal","grandtotal" },
        {"IsActive", "IsActive" },
        {"galv", "Galvanized" },


    };

    /// <summary>
    /// The null entries give no group-specific name, so sorting a group by "type" or "costper"
    /// falls through to the base selector with the raw column name.
    /// </summary>
    private IDictionary<string, string> groupMappings = new Dictionary<string, string>()
    {
        {"sortNumber","sortNumber" },
        {"description","mark" },
        {"quan", "quan" },

        {"type", null },
        {"size", null },
        {"grade",null },
        {"length", null },

        {"fieldhours", "FieldHoursPer" },
        {"shophours", "ShopHoursPer" },
        {"costper", null },
        {"costdesig", null },
        {"totalcost", null },
        {"grandtotal","grandtotal" },
        {"IsActive", "IsActive" },
        {"galv", "Galvanized" },


    };

    /// <summary>
    /// Price rows use their own column keys, e.g. "grandtotal" sorts by DisplayPrice and "mark" by
    /// Name.
    /// </summary>
    private IDictionary<string, string> priceMappings = new Dictionary<string, string>()
    {
        {"sortNumber","sortNumber" },
        {"mark","Name" },
        { "isbase", "IsBase" },

        {"include", "IncludeInBase" },
        {"fob", "fob" },
        {"active", "IsActive" },
        {"galv", "Galvanized" },
        {"grandtotal","DisplayPrice" },
        {"round","RoundPrice" },
        {"jobtype","JobType" },



    };

    public override IComparable? SelectComparable(string columnName, object obj, Calteto.UI.Tools.SortType stype)
    {
        // The type checks run in order, and only a match with a non-null mapping returns early.
        if (obj is bidPart part)
        {
            var selectName = partMappings.SafeGet(columnName);
            if (selectName is not null)
            {
                return base.SelectComparable(selectName, obj, stype);
            }

        }
        if(obj is bidGroup group)
        {
            var selectName = groupMappings.SafeGet(columnName);
            if (selectName is not null)
            {
                return base.SelectComparable(selectName, obj, stype);
            }
        }
        if(obj is bidPrice price)
        {
            var selectName = priceMappings.SafeGet(columnName);
            if (selectName is not null)
            {
                return base.SelectComparable(selectName, obj, stype);
            }
        }
        // This is the fallback for unmapped columns and for objects of any other type.
        return base.SelectComparable(columnName, obj, stype);
    }
}
