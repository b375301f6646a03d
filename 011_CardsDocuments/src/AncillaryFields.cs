/*
 * Defines the fixed set of ancillary cost category names, exposes them as a cached read-only list,
 * and derives menu entries from that list. IsAncillary checks a material's type against the same
 * list, so a name added to NamesArray becomes ancillary and, unless excluded in GetMenuItems, also
 * a menu item. Names is built from NamesArray on first access and then reused, and MenuItems is
 * built once from Names in the same way.
 */
using Cards.Services;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Calteto.Repository;

namespace Cards.Documents
{
    public static class AncillaryFieldsExtensions
    {
        /// <summary>
        /// Matching ignores case, so a material typed "field labor" counts; "Manual Detailing" also
        /// matches even though it has no constant and no menu entry.
        /// </summary>
        public static bool IsAncillary(this IMaterial mat)
            => AncillaryFields.Names.Contains(mat.type, StringComparer.OrdinalIgnoreCase);
    }

    public class AncillaryFields
    {
      
        public const string Detailing = nameof(Detailing);
        public const string Painting = nameof(Painting);
        public const string Sublet = nameof(Sublet);
        public const string Delivery = nameof(Delivery);
        public const string Rental = nameof(Rental);
        public const string Crane = nameof(Crane);
        public const string FieldTrips = "Field Trips";
        public const string FieldLabor = "Field Labor";
        public const string ShopLabor = "Shop Labor";
        public const string TravelSub = "Travel/Sub";
        public const string Forklift = nameof(Forklift);
        public const string ScissorLift = "Scissor Lift";
        public const string Misc = nameof(Misc);
        public const string Buyout = nameof(Buyout);
        public const string Material = nameof(Material);
        public const string Galvanize = nameof(Galvanize);
        public const string Profit = nameof(Profit);
        public const string Tax = nameof(Tax);
        public const string Adjustment = nameof(Adjustment);
        
        /// <summary>
        /// Order here sets the order of Names and of the menu. Edits to this array after Names is
        /// first read are not seen, because the list is copied from it only once.
        /// </summary>
        public static string[] NamesArray =
        [ Detailing,
            "Manual Detailing",
            Painting,
            Sublet,
			FieldTrips,
            Delivery,
            Rental,
            Crane,
            TravelSub,
            Misc,
            Buyout,
            Material,
            Galvanize,
            Forklift,
            "Scissor Lift",
			"Field Labor",
			"Shop Labor",
            Profit,
            Tax,
            Adjustment
        ];
        static IReadOnlyList<string> _names;
        static ImmutableList<MenuName> _menus;
        public static IReadOnlyList<string> Names
        {
            get
            {
                if (_names == null)
                    _names = ImmutableList.CreateRange(NamesArray);
                return _names;
            }
        }

        public static ImmutableList<MenuName> MenuItems
        {
            get
            {
                if (_menus == null)
                    _menus = ImmutableList.CreateRange(GetMenuItems());
                return _menus;
            }
        }

        public static IEnumerable<MenuName> GetMenuItems()
        {
            foreach (var n in Names)
            {
                // Manual Detailing is recognized as ancillary but is not offered as a menu choice.
                if (n == "Manual Detailing")
                    continue;
                yield return new MenuName(n);
            }
        }
    }

    public class MenuName
    {
        public MenuName(string name)
        {
            Name = name;
        }
        public string Name { get; set; }
        public bool IsSeparator { get; set; }
        /// <summary>
        /// Each read returns a new instance whose Name is null.
        /// </summary>
        public static MenuName Separator => new MenuName(null) { IsSeparator = true };
    }
}
