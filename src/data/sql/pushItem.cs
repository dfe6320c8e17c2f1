using System;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A row of the push settings for a tile's messages (or, without a tile, the municipality's
    /// general messages): its text (bez, the row's Title), the tile and the function type id its
    /// subscription is kept under.
    /// </summary>
    public class pushItem : itemBase
    {
        public string bez { get; set; }
        public Guid kachelGid { get; set; }
        public int funktiontypid { get; set; }

        protected override string getTitle()
        {
            return bez;
        }

        protected override string getSubTitle()
        {
            return null;
        }

        protected override string getImage()
        {
            return null;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var push = source as jsonPushListItem;
            if (push == null)
                return false;

            bez = push.bez;
            kachelGid = push.kachelgid;
            funktiontypid = push.funktiontypid;
            return true;
        }
    }
}
