using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A picture a kiosk pane shows: the picture (Image), its alternative text, its name (Title)
    /// and the file a tap opens when it is a PDF.
    /// </summary>
    public class kioskItem : itemBase
    {
        public string Bezeichnung { get; set; }
        public string Foto { get; set; }
        public string AltBez { get; set; }
        public string Datei { get; set; }
        public string DateiExtension { get; set; }

        protected override string getTitle()
        {
            return Bezeichnung;
        }

        protected override string getSubTitle()
        {
            return null;
        }

        protected override string getImage()
        {
            return Foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var kiosk = source as jsonKioskItem;
            if (kiosk == null)
                return false;

            Bezeichnung = kiosk.bez;
            Foto = kiosk.foto;
            AltBez = kiosk.altbez;
            Datei = kiosk.datei;
            DateiExtension = kiosk.dateiextension;
            return true;
        }
    }
}
