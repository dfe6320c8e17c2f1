using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// An official procedure as a list row: title, category as subtitle, picture; the list filters
    /// by category (TypoOnr) and the procedure's form opens at Externallink.
    /// </summary>
    public class amtswegeItem : itemBase
    {
        private string _Bez;
        private string _TypoBez;
        private string _Foto;

        /// <summary>
        /// Number of the procedure's category.
        /// </summary>
        public int TypoOnr { get; set; }

        /// <summary>
        /// Address of the procedure's online form.
        /// </summary>
        public string Externallink { get; set; }

        protected override string getTitle()
        {
            return _Bez;
        }

        protected override string getSubTitle()
        {
            return _TypoBez;
        }

        protected override string getImage()
        {
            return _Foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var amtsweg = source as jsonAmtswegeListItem;
            if (amtsweg == null)
                return false;
            _Bez = amtsweg.bez;
            _TypoBez = amtsweg.typobez;
            _Foto = amtsweg.foto;
            TypoOnr = amtsweg.typoonr;
            Externallink = amtsweg.externallink;
            return true;
        }
    }
}
