using System.Collections.Generic;
using gem2go.data.json;
using gem2go.data.sql;

namespace Gem2Go.helpers
{
    /// <summary>
    /// Reads the records of a text page (textDetailView).
    /// </summary>
    public static class textDetailParser
    {
        /// <summary>
        /// Makes the text entry (title and HTML text) of one jsonTextListItem and adds it to the
        /// page's entries. A record that is no text record gives null and is not added.
        /// </summary>
        public static sqlResultItem ParseJsonEntry(jsonDataItem item, List<sqlResultItem> entries)
        {
            sqlResultItem entry = new sqlResultItem();
            if (!entry.loadFromJson(0, true, item))
                return null;
            entries.Add(entry);
            return entry;
        }
    }
}
