using System.Collections.Generic;
using System.Linq;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// Office hours: detail page with the hours under their heading and the consultation days
    /// of the persons under theirs.
    /// </summary>
    public class sprechzeitenItem : itemBase
    {
        public string headerzeiten { get; set; }
        public string zeiten { get; set; }
        public string sprechtageheader { get; set; }

        /// <summary>
        /// The persons with a name or hours to show; empty, never null.
        /// </summary>
        public List<Personal> personen { get; set; } = new List<Personal>();

        private string _Bez;
        private string _Foto;

        protected override string getTitle()
        {
            return _Bez;
        }

        protected override string getSubTitle()
        {
            return null;
        }

        protected override string getImage()
        {
            return _Foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var sprechzeiten = source as jsonsprechzeiten;
            if (sprechzeiten == null)
                return false;

            _Bez = sprechzeiten.bez;
            _Foto = sprechzeiten.foto;
            if (jsonIsList)
                return true;

            headerzeiten = sprechzeiten.headerzeiten;
            zeiten = sprechzeiten.zeiten;
            sprechtageheader = sprechzeiten.sprechtageheader;
            personen = sprechzeiten.personen == null
                ? new List<Personal>()
                : sprechzeiten.personen.Where(p => p != null && (!string.IsNullOrEmpty(p.name) || !string.IsNullOrEmpty(p.zeiten))).ToList();
            return true;
        }
    }
}
