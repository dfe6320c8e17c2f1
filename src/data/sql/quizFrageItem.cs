using System.Collections.Generic;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// One question of a quiz: Typ 6950 single choice, 6951 multiple choice, 6952 fill in the
    /// gaps (the answer text holds the expected words as @{word}).
    /// </summary>
    public class quizFrageItem : itemBase
    {
        /// <summary>
        /// One answer: its HTML text and whether it is right.
        /// </summary>
        public class quizAntwort
        {
            public string Antwort { get; set; }
            public bool Correct { get; set; }
        }

        public string Bez { get; set; }
        public string Text { get; set; }
        public int Typ { get; set; }

        /// <summary>
        /// The answers; empty when the question has none.
        /// </summary>
        public List<quizAntwort> Antworten { get; set; } = new List<quizAntwort>();

        protected override string getTitle()
        {
            return Bez;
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
            var json = source as jsonQuiz.jsonQuizFrage;
            if (json == null)
                return false;
            Bez = json.bez;
            Text = json.text;
            Typ = json.typid;
            Antworten = new List<quizAntwort>();
            if (json.antworten != null)
            {
                foreach (var antwort in json.antworten)
                {
                    if (antwort != null)
                        Antworten.Add(new quizAntwort { Antwort = antwort.antwort ?? "", Correct = antwort.correct });
                }
            }
            return true;
        }
    }
}
