using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// The answer of a street search (getStrassenRegister, getPushStreetsJson): the
    /// streets found and the topics street pushes can be subscribed to.
    /// </summary>
    public class jsonPushStrassen : jsonDataItem
    {
        public List<jsonMuellkalenderStrassen> strassen { get; set; }
        public List<jsonInteressenItem> interessen { get; set; }
    }
}
