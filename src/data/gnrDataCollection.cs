using System.Collections.Generic;
using System.Linq;
using gem2go.data.json;

namespace gem2go.data
{
    /// <summary>
    /// Messages of the user's favourite municipalities, read per municipality and function
    /// (e.g. GemeindeNachrichten) and held for the process.
    /// </summary>
    public class gnrDataCollection
    {
        public static gnrDataCollection instance { get; } = new gnrDataCollection();

        // gnr -> function -> the records last read
        private readonly Dictionary<int, Dictionary<Gem2GoHttpConnection.Gem2GoFunktion, List<jsonDataItem>>> messages =
            new Dictionary<int, Dictionary<Gem2GoHttpConnection.Gem2GoFunktion, List<jsonDataItem>>>();

        private gnrDataCollection()
        {
        }

        /// <summary>
        /// Reads the function's messages again for every favourite municipality: all of them
        /// (force), or only those not read yet. A municipality whose read fails keeps what it
        /// had. Blocks on the requests.
        /// </summary>
        public void reSyncMessages(Gem2GoHttpConnection.Gem2GoFunktion funktion, bool force)
        {
            foreach (int gnr in SqlDatabase.gemeindeFavoriteGetList().Select(f => f.Gnr).Where(g => g > 0))
            {
                lock (messages)
                {
                    if (!force && messages.ContainsKey(gnr) && messages[gnr].ContainsKey(funktion))
                        continue;
                }
                var connection = new Gem2GoHttpConnection(gnr, GemeindeData.SprachId, false);
                List<jsonDataItem> read = connection.getDataList<jsonDataItem>(funktion.ToString()).Result;
                if (read == null)
                    continue;
                lock (messages)
                {
                    if (!messages.ContainsKey(gnr))
                        messages[gnr] = new Dictionary<Gem2GoHttpConnection.Gem2GoFunktion, List<jsonDataItem>>();
                    messages[gnr][funktion] = read;
                }
            }
        }
    }
}
