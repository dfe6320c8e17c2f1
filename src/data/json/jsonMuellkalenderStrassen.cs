using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// A street of the waste calendar and the street pushes (tourinfo_cityselect,
    /// settingsMuelllKalender, jsonPushStrassen.strassen): its name, the part of the municipality
    /// it lies in (fraktion, empty for none) and its house numbers.
    /// </summary>
    public class jsonMuellkalenderStrassen : jsonDataItem
    {
        public string fraktion { get; set; }
        public List<jsonMuellkalenderStrassenHnr> hnrs { get; set; }

        /// <summary>
        /// The name with the part of the municipality in brackets, "Hauptstraße (Nord)"; the name
        /// alone where there is none.
        /// </summary>
        public string bezWithFraktion
        {
            get { return string.IsNullOrEmpty(fraktion) ? bez : bez + " (" + fraktion + ")"; }
        }
    }
}
