using System;
using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server answer of the job market (Jobs): the offers and the occupational fields they are
    /// filtered by.
    /// </summary>
    public class jsonJobs : jsonDataItem
    {
        /// <summary>
        /// One job offer of an outside provider.
        /// </summary>
        public class job : jsonDataItem
        {
            public DateTime? datum { get; set; }
            public string detailurl { get; set; }
            public string providerlogourl { get; set; }

            /// <summary>
            /// The occupational fields of the offer.
            /// </summary>
            public List<int> typids { get; set; }
        }

        /// <summary>
        /// An occupational field: its id and name.
        /// </summary>
        public class typ
        {
            public int typid { get; set; }
            public string bez { get; set; }
        }

        public List<job> jobs { get; set; }
        public List<typ> filter { get; set; }
    }
}
