namespace gem2go.data.json
{
    /// <summary>
    /// Base of every record the content server sends: the object number and the object's
    /// municipality number, as strings the way they travel in links and request parameters,
    /// and the fields that several kinds of record share.
    /// </summary>
    public class jsonDataItem
    {
        public string onr { get; set; }
        public string onrgnr { get; set; }

        public int onrAsInt
        {
            get { return sql.itemBase.parseNumber(onr); }
        }

        public int onrGnrAsInt
        {
            get { return sql.itemBase.parseNumber(onrgnr); }
        }

        // Name, text and picture.
        public string bez { get; set; }
        public string altbez { get; set; }
        public string titel { get; set; }
        public string vorname { get; set; }
        public string name { get; set; }
        public string text { get; set; }
        public string vorhtml { get; set; }
        public string foto { get; set; }
        public string farbe { get; set; }
        public string url { get; set; }
        public string externallink { get; set; }

        // Attached file.
        public string datei { get; set; }
        public string dateibez { get; set; }
        public string dateiextension { get; set; }
        public string dateisize { get; set; }

        // Place: address, position (NaN when unknown) and map icon.
        public string strasse { get; set; }
        public string hnr { get; set; }
        public string plz { get; set; }
        public string ort { get; set; }
        public string ortname { get; set; }
        public int gnr { get; set; }
        public string tel { get; set; }
        public string email { get; set; }
        public double lat { get; set; } = double.NaN;
        public double lng { get; set; } = double.NaN;
        public string mapicon { get; set; }
        public string mapicondesc { get; set; }
        public string katid { get; set; }
        public int punkte { get; set; }

        // Opening hours and whether the place is open now (null: not known).
        public string zeiten { get; set; }
        public string oeffnungszeiten { get; set; }
        public string oeffnungszeitenue { get; set; }
        public bool? geoeffnet { get; set; }

        // Address (adr…) and contact person (kon…) blocks of directory entries.
        public string adrstrasse { get; set; }
        public string adrhnr { get; set; }
        public string adrplz { get; set; }
        public string adrort { get; set; }
        public string adrtel1 { get; set; }
        public string adrtel2 { get; set; }
        public string adremail { get; set; }
        public string adrlink { get; set; }
        public string adrlinkbez { get; set; }
        public string kontitel { get; set; }
        public string konvorname { get; set; }
        public string konnachname { get; set; }
        public string konhtitel { get; set; }
        public string kontel1 { get; set; }
        public string konemail { get; set; }
    }
}
