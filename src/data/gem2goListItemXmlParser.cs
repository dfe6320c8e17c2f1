using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using gem2go.data.sql;

namespace gem2go.data
{
    /// <summary>
    /// Reads a municipality's tile menu, the XML getGemeindeDetail answers (its format is
    /// described at the top of stubs/server/data/getGemeindeDetail_99001.xml), into menuItems.
    /// </summary>
    public static class gem2goListItemXmlParser
    {
        /// <summary>
        /// The tiles of the menu's groups, in order: GruppeReihung is the group's place (1, 2, …),
        /// GruppeBez its name, Position the tile's place in the menu. A tile tied to a beacon
        /// (instanceid) is left out unless instanceId, the beacon the app was opened through, is
        /// that one. refreshBilderNeeded is set when a tile's icon is not the one stored for it
        /// (a new tile or a changed icon). Null when the text is no menu.
        /// </summary>
        public static List<menuItem> parseGemeindeDetailDocument(string xml, ref bool refreshBilderNeeded, string instanceId)
        {
            XElement menu = parse(xml);
            if (menu == null)
                return null;
            int gnr = (int?)menu.Attribute("gnr") ?? 0;

            var items = new List<menuItem>();
            int reihung = 0;
            foreach (XElement gruppe in menu.Elements("gruppe"))
            {
                reihung++;
                foreach (XElement kachel in gruppe.Elements("kachel"))
                {
                    string kachelInstance = (string)kachel.Attribute("instanceid");
                    if (!string.IsNullOrEmpty(kachelInstance) && !string.Equals(kachelInstance, instanceId, StringComparison.OrdinalIgnoreCase))
                        continue;
                    menuItem item = tile(kachel, gnr);
                    item.GruppeReihung = reihung;
                    item.GruppeBez = (string)gruppe.Attribute("name");
                    item.Position = items.Count + 1;
                    items.Add(item);
                }
            }

            if (gnr > 0)
            {
                List<menuItem> stored = SqlDatabase.gemeindeKachelGetList(gnr);
                refreshBilderNeeded = refreshBilderNeeded
                    || items.Any(i => !stored.Any(s => s.KachelGid == i.KachelGid && s.IconImage == i.IconImage));
            }
            return items;
        }

        /// <summary>
        /// The top tiles (the menu's &lt;top&gt;), in order, with KachelIsTop set and group 0.
        /// Null when the text is no menu.
        /// </summary>
        public static List<menuItem> parseGemeindeDetailTopDocument(string xml)
        {
            XElement menu = parse(xml);
            if (menu == null)
                return null;
            int gnr = (int?)menu.Attribute("gnr") ?? 0;

            var items = new List<menuItem>();
            foreach (XElement kachel in menu.Elements("top").Elements("kachel"))
            {
                menuItem item = tile(kachel, gnr);
                item.KachelIsTop = true;
                item.GruppeReihung = 0;
                item.Position = items.Count + 1;
                items.Add(item);
            }
            return items;
        }

        private static XElement parse(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return null;
            try
            {
                XElement root = XDocument.Parse(xml).Root;
                return root != null && root.Name.LocalName == "menu" ? root : null;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        private static menuItem tile(XElement kachel, int gnr)
        {
            Guid gid;
            Gem2GoHttpConnection.Gem2GoFunktion funktion;
            string link = (string)kachel.Attribute("link");
            return new menuItem
            {
                Gnr = gnr,
                KachelId = (int?)kachel.Attribute("id") ?? 0,
                KachelGid = Guid.TryParse((string)kachel.Attribute("gid"), out gid) ? gid : Guid.Empty,
                Text = (string)kachel.Attribute("name"),
                KachelFunktion = Enum.TryParse((string)kachel.Attribute("funktion"), out funktion) && Enum.IsDefined(typeof(Gem2GoHttpConnection.Gem2GoFunktion), funktion)
                    ? funktion : Gem2GoHttpConnection.Gem2GoFunktion.None,
                IconImage = (string)kachel.Attribute("icon"),
                DetailOnr = (int?)kachel.Attribute("onr") ?? 0,
                ExternalLink = string.IsNullOrEmpty(link) ? null : link,
                ListImageTyp = (int?)kachel.Attribute("listimagetyp") ?? 0,
                KachelIsQuickscan = (bool?)kachel.Attribute("quickscan") ?? false
            };
        }
    }
}
