using System.Collections.Generic;
using System.Linq;

namespace gem2go.data.sql
{
    /// <summary>
    /// Storing a municipality's menu tiles.
    /// </summary>
    public static class menuItemExtensions
    {
        /// <summary>
        /// Stores the tiles in this order as the municipality's top tiles (top) or its other
        /// tiles, with their groups; tiles stored before keep their use count.
        /// </summary>
        public static void SaveSqliteOrder(this IEnumerable<menuItem> items, int gnr, bool top = false)
        {
            if (items == null)
                return;
            SqlDatabase.gemeindeKachelSaveOrder(gnr, top, items.ToList());
        }
    }
}
