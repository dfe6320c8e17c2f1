using System;
using gem2go.data.json;
using SQLite;
using Xamarin.Forms;

namespace gem2go.data.sql
{
    /// <summary>
    /// A tile of a municipality's menu (from the getGemeindeDetail XML), kept in the local
    /// database with its order (Position, GruppeReihung; top tiles in group 0) and how often and
    /// when it was last opened. Also the navigation payload of a tile; Title is its Text, Image its
    /// icon.
    /// </summary>
    public class menuItem : itemBase
    {
        /// <summary>
        /// The stored row; the message centre's notices of a tile's new content name it.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int DataRecordId { get; set; }

        public int KachelId { get; set; }
        public Guid KachelGid { get; set; }

        [Ignore]
        public Gem2GoHttpConnection.Gem2GoFunktion KachelFunktion { get; set; }

        /// <summary>
        /// KachelFunktion as stored: by name, so that stored tiles keep their function when the
        /// list of functions grows.
        /// </summary>
        [Column("KachelFunktion")]
        public string KachelFunktionName
        {
            get { return KachelFunktion.ToString(); }
            set
            {
                Gem2GoHttpConnection.Gem2GoFunktion funktion;
                KachelFunktion = Enum.TryParse(value, out funktion) ? funktion : default(Gem2GoHttpConnection.Gem2GoFunktion);
            }
        }

        public string Text { get; set; }
        public string IconImage { get; set; }

        /// <summary>
        /// The tile's short text, the title of its list: its Text.
        /// </summary>
        public string KachelKurztext
        {
            get { return Text; }
        }

        /// <summary>
        /// The category the tile's list shows (its title, in place of KachelKurztext); empty for
        /// none.
        /// </summary>
        public string KategorieTitel { get; set; }

        /// <summary>
        /// A further value the tile's list is read with; empty for none.
        /// </summary>
        public string additionalValue { get; set; }

        /// <summary>
        /// The place of the tile in the menu (SaveSqliteOrder numbers the tiles in their order).
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// The order number of the tile's group (menuGroup.Reihung); 0 for the top tiles.
        /// </summary>
        public int GruppeReihung { get; set; }

        /// <summary>
        /// The name of the tile's group; SaveSqliteOrder stores the groups from it.
        /// </summary>
        public string GruppeBez { get; set; }

        public int UsedCounter { get; set; }
        public DateTime LastUsed { get; set; }
        public int TypoOnr { get; set; }
        public int TypId { get; set; }
        public int GelbeseiteTypId { get; set; }
        public bool AdditionalFilter { get; set; }
        public int DetailOnr { get; set; }
        public string ExternalLink { get; set; }
        public int ListImageTyp { get; set; }
        public bool KachelIsTop { get; set; }
        public bool KachelIsQuickscan { get; set; }
        public string BackgroundColor { get; set; }
        public string BorderColor { get; set; }
        public string MenuTextColor { get; set; }

        /// <summary>
        /// The colour of a hex text; Transparent when it is empty (not set).
        /// </summary>
        public Color getColor(string hex)
        {
            return gemeindeKonfig.colorFromHex(hex);
        }

        protected override string getTitle()
        {
            return Text;
        }

        protected override string getSubTitle()
        {
            return null;
        }

        protected override string getImage()
        {
            return IconImage;
        }

        /// <summary>
        /// Tiles come from the menu XML (gem2goListItemXmlParser), not from a json record.
        /// </summary>
        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            return false;
        }
    }
}
