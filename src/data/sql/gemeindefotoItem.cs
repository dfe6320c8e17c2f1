using System.Collections.Generic;
using System.Linq;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// The photos one municipality (onrgnr) uses, a group of the photo credits; the view sets
    /// the group's title (bez) to the municipality's local name.
    /// </summary>
    public class gemeindefotoItem : itemBase
    {
        private string _bez;

        public string bez
        {
            get { return _bez; }
            set { _bez = value; OnPropertyChanged(); OnPropertyChanged(nameof(Title)); }
        }

        /// <summary>
        /// The photos; null where the server sends none.
        /// </summary>
        public List<fotoinfoItem> fotos { get; set; }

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
            var gemeindeFotos = source as jsonGemeindeFotos;
            if (gemeindeFotos == null)
                return false;
            bez = gemeindeFotos.bez;
            fotos = gemeindeFotos.fotos?
                .Where(f => f != null)
                .Select(f =>
                {
                    var foto = new fotoinfoItem();
                    foto.loadFromJson(Gnr, true, f);
                    return foto;
                })
                .ToList();
            return true;
        }
    }
}
