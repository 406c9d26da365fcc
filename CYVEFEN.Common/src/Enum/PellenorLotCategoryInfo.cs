/*
 * Maps each LotCategory value to a display name, an icon name and whether it can be picked, with
 * Order giving the picker sequence. The eight categories in Order are exactly the ones Selectable
 * accepts. Community and recent get names and icons but can't be picked. Shopping and welcome are
 * flagged by Retired and named with a "(retired)" suffix. Any other value falls to the default
 * branch of each switch.
 */
namespace CYVEFEN.Common.Enum
{
    /// <summary>
    /// Display names and grouping for the lot categories.
    /// </summary>
    public static class PellenorLotCategoryInfo
    {
        /// <summary>Picker order: residences first.</summary>
        public static readonly LotCategory[] Order = new LotCategory[]
        {
            LotCategory.residence,
            LotCategory.offbeat,
            LotCategory.games,
            LotCategory.money,
            LotCategory.romance,
            LotCategory.entertainment,
            LotCategory.skills,
            LotCategory.services
        };

        /// <summary>
        /// Display names don't follow the enum member names: money shows as "Workshop" and games as
        /// "Restaurant", for example. Any unlisted value, including one outside the enum's defined
        /// members, returns "No category".
        /// </summary>
        public static string Name(LotCategory c)
        {
            switch (c)
            {
                case LotCategory.money: return "Workshop";
                case LotCategory.offbeat: return "Farm";
                case LotCategory.romance: return "Studio";
                case LotCategory.services: return "Spa";
                case LotCategory.skills: return "Academy";
                case LotCategory.games: return "Restaurant";
                case LotCategory.entertainment: return "Entertainment";
                case LotCategory.residence: return "Home";
                case LotCategory.community: return "Community";
                case LotCategory.recent: return "Visited";
                // These two are the only values Retired reports true for. Icon has no case for
                // them, so they draw with layout-grid.
                case LotCategory.shopping: return "Shopping (retired)";
                case LotCategory.welcome: return "Welcome (retired)";
                default: return "No category";
            }
        }

        /// <summary>Icon name for each category; layout-grid for everything else.</summary>
        public static string Icon(LotCategory c)
        {
            switch (c)
            {
                case LotCategory.money: return "hammer";
                case LotCategory.offbeat: return "seedling";
                case LotCategory.romance: return "palette";
                case LotCategory.services: return "bath";
                case LotCategory.skills: return "school";
                case LotCategory.games: return "tools-kitchen-2";
                case LotCategory.entertainment: return "masks-theater";
                case LotCategory.residence: return "home";
                case LotCategory.community: return "town-hall";
                case LotCategory.recent: return "walk";
                // Shopping, welcome and any unlisted value end up here.
                default: return "layout-grid";
            }
        }

        /// <summary>
        /// True for exactly the eight members of Order and false for community, recent, the retired
        /// pair and unknown values. A new pickable category has to be added to Order, Name, Icon
        /// and this switch together.
        /// </summary>
        public static bool Selectable(LotCategory c)
        {
            switch (c)
            {
                case LotCategory.money: // Workshop
                case LotCategory.offbeat: // Farm
                case LotCategory.romance: // Studio
                case LotCategory.services: // Spa
                case LotCategory.skills: // Academy
                case LotCategory.games: // Restaurant
                case LotCategory.entertainment: // Entertainment
                case LotCategory.residence: // Home
                    return true;
                default: return false;
            }
        }

        /// <summary>
        /// True only for shopping and welcome, both of which Selectable already rejects.
        /// </summary>
        public static bool Retired(LotCategory c) { return c == LotCategory.shopping || c == LotCategory.welcome; }
    }
}
