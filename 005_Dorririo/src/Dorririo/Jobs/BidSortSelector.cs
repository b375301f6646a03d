/*
 * Translates a sort column name into the property name to sort by, according to the kind of row
 * being sorted: part, group or price rows. It then hands the translated name to the base selector.
 * The three tables below are read-only lookups consulted on every comparison.
 */
using Cards.Documents;
using System;
using System.Collections.Generic;
using Calteto.Tools;
using Calteto.UI.Tools;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows;
using Cards.Services;
using Calteto.Repository;
using DevExpress.Mvvm;
using System.Security.Cryptography;
using DevExpress.Mvvm.DataAnnotations;
using System.Data.Common;

namespace DorriRio.Jobs
{
    public class BidSortSelector : DefaultSortSelector
    {
        /// <summary>
        /// Each row type is tested against its own table. For example, column "shophours" on a
        /// bidPart sorts by "minPer", but on a bidGroup it sorts by "ShopHoursPer".
        /// </summary>
        public override IComparable SelectComparable(string columnName, object obj, SortType stype)
        {
            if (obj is bidPart && partMappings.SafeGet(columnName) is string partMapping)
            {
                return base.SelectComparable(partMapping, obj, stype);
            }
            if (obj is bidGroup && groupMappings.SafeGet(columnName) is string groupMapping)
            {
                return base.SelectComparable(groupMapping, obj, stype);
            }
            if (obj is bidPrice && priceMappings.SafeGet(columnName) is string priceMapping)
            {
                return base.SelectComparable(priceMapping, obj, stype);
            }
            // Rows of another type, and matches whose lookup did not yield a string, reach here.
            // The base selector then gets the untranslated column name.
            return base.SelectComparable(columnName, obj, stype);
        }

        /// <summary>
        /// The keys use the default case-sensitive comparer, so a column name must match a key
        /// exactly to be translated.
        /// </summary>
        private IDictionary<string, string> partMappings = new Dictionary<string, string>()
        {
            ["sortNumber"] = "sortNumber",
            ["description"] = "mark",
            ["quan"] = "quanPer",
            ["type"] = "type",
            ["size"] = "size",
            ["grade"] = "grade",
            ["length"] = "length",
            ["fieldhours"] = "fieldMinPer",
            ["shophours"] = "minPer",
            ["costper"] = "costper",
            ["costdesig"] = "costdesig",
            ["totalcost"] = "totalcost",
            ["grandtotal"] = "grandtotal",
            ["IsActive"] = "IsActive",
            ["galv"] = "Galvanized"
        };
        /// <summary>
        /// A null entry fails the is-string test in SelectComparable, so groups sort those columns
        /// by the raw column name.
        /// </summary>
        private IDictionary<string, string> groupMappings = new Dictionary<string, string>()
        {
            ["sortNumber"] = "sortNumber",
            ["description"] = "mark",
            ["quan"] = "quan",
            ["type"] = null,
            ["size"] = null,
            ["grade"] = null,
            ["length"] = null,
            ["fieldhours"] = "FieldHoursPer",
            ["shophours"] = "ShopHoursPer",
            ["costper"] = null,
            ["costdesig"] = null,
            ["totalcost"] = null,
            ["grandtotal"] = "grandtotal",
            ["IsActive"] = "IsActive",
            ["galv"] = "Galvanized"
        };
        /// <summary>
        /// Price rows use their own column keys ("mark", "active"), not the part and group keys
        /// "description" and "IsActive".
        /// </summary>
        private IDictionary<string, string> priceMappings = new Dictionary<string, string>()
        {
            ["sortNumber"] = "sortNumber",
            ["mark"] = "Name",
            ["isbase"] = "IsBase",
            ["include"] = "IncludeInBase",
            ["fob"] = "fob",
            ["active"] = "IsActive",
            ["galv"] = "Galvanized",
            ["grandtotal"] = "DisplayPrice",
            ["round"] = "RoundPrice",
            ["jobtype"] = "JobType",
        };
    }

}
