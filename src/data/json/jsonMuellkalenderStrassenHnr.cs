using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// A house number of a street (jsonMuellkalenderStrassen.hnrs): its text and the waste
    /// calendar types collected there (the "typeids" the calendar dates are read with).
    /// </summary>
    public class jsonMuellkalenderStrassenHnr : jsonDataItem
    {
        public List<int> muellkalendertypoonrs { get; set; }
    }
}
