/*
 * Keeps a sector's name and picture from its server record as title and image, with no subtitle.
 */
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A business sector (Branche): its name and picture.
    /// </summary>
    public class branchenItem : itemBase
    {
        private string bez;
        private string foto;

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
            return foto;
        }

        /// <summary>
        /// List and detail records are read alike, since jsonIsList is not used; another record
        /// type returns false and leaves both fields unset.
        /// </summary>
        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonBranchenListItem;
            if (json == null)
                return false;
            bez = json.bez;
            foto = json.foto;
            return true;
        }
    }
}
