using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a quiz at a scavenger-hunt station: title, text, picture and its
    /// questions in the order they are asked.
    /// </summary>
    public class jsonQuiz : jsonDataItem
    {
        /// <summary>
        /// One question: typid 6950 single choice, 6951 multiple choice, 6952 fill in the gaps.
        /// </summary>
        public class jsonQuizFrage : jsonDataItem
        {
            public int typid { get; set; }
            public List<jsonQuizAntwort> antworten { get; set; }
        }

        /// <summary>
        /// One answer: an HTML text and whether it is right; for a fill-in question the text
        /// with the expected words as @{word}.
        /// </summary>
        public class jsonQuizAntwort
        {
            public string antwort { get; set; }
            public bool correct { get; set; }
        }

        public List<jsonQuizFrage> fragen { get; set; }
    }
}
