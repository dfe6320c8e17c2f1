using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A newspaper issue as a list row: title, date and cover picture. A tap opens the issue's
    /// file, which is read afresh from the server.
    /// </summary>
    public class zeitungItem : itemBase
    {
        private string _Bez;
        private string _Datum;
        private string _Foto;

        protected override string getTitle()
        {
            return _Bez;
        }

        protected override string getSubTitle()
        {
            return _Datum;
        }

        protected override string getImage()
        {
            return _Foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var zeitung = source as jsonZeitungListItem;
            if (zeitung == null)
                return false;
            _Bez = zeitung.bez;
            _Datum = zeitung.datum?.ToString("dd.MM.yyyy");
            _Foto = zeitung.foto;
            return true;
        }
    }
}
