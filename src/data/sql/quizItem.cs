using System.Collections.Generic;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A quiz of a scavenger-hunt station: title, text, picture and its questions in the order
    /// they are asked.
    /// </summary>
    public class quizItem : itemBase
    {
        private string bez;

        public string Text { get; set; }
        public string Foto { get; set; }

        /// <summary>
        /// The questions; empty when the quiz has none.
        /// </summary>
        public List<quizFrageItem> Fragen { get; set; } = new List<quizFrageItem>();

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
            return Foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonQuiz;
            if (json == null)
                return false;
            bez = json.bez;
            Text = json.text;
            Foto = json.foto;
            Fragen = new List<quizFrageItem>();
            if (json.fragen != null)
            {
                foreach (var jsonFrage in json.fragen)
                {
                    var frage = new quizFrageItem();
                    frage.loadFromJson(Gnr, false, jsonFrage);
                    Fragen.Add(frage);
                }
            }
            return true;
        }
    }
}
