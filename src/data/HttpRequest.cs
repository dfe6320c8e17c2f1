using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace gem2go.data
{
    /// <summary>
    /// The HTTP transport under Gem2GoHttpConnection: one shared client and a cache of the answers
    /// to reads (GET), kept for the life of the app. A connection made with useCache answers a read
    /// from the cache when it holds one; every read stores its answer there; every write empties it,
    /// so what a write changes is read fresh.
    /// </summary>
    public static class HttpRequest
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private static readonly ConcurrentDictionary<string, string> cache = new ConcurrentDictionary<string, string>();
        private static bool enableCaching = true;

        /// <summary>
        /// Whether reads are cached at all (the app setting; the rating page turns it off while it
        /// is open). Turning it off empties the cache.
        /// </summary>
        public static bool EnableCaching
        {
            get { return enableCaching; }
            set
            {
                enableCaching = value;
                if (!value)
                    cache.Clear();
            }
        }

        /// <summary>
        /// The text the server answers to GET url, null when the request fails (no server, an error
        /// status, a timeout).
        /// </summary>
        internal static async Task<string> getAsync(string url, bool fromCache)
        {
            string text;
            if (fromCache && enableCaching && cache.TryGetValue(url, out text))
                return text;
            text = await sendAsync(HttpMethod.Get, url, null).ConfigureAwait(false);
            if (text != null && enableCaching)
                cache[url] = text;
            return text;
        }

        /// <summary>
        /// The text the server answers to POST url with the JSON body, null when the request fails.
        /// </summary>
        internal static Task<string> postAsync(string url, string json)
        {
            cache.Clear();
            return sendAsync(HttpMethod.Post, url, new StringContent(json, Encoding.UTF8, "application/json"));
        }

        private static async Task<string> sendAsync(HttpMethod method, string url, HttpContent content)
        {
            try
            {
                using (var request = new HttpRequestMessage(method, url) { Content = content })
                using (var response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                        return null;
                    return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
            catch (HttpRequestException)
            {
                return null;
            }
            catch (TaskCanceledException)
            {
                // the timeout
                return null;
            }
            catch (InvalidOperationException)
            {
                // no absolute address: ServerUrl not set
                return null;
            }
            catch (UriFormatException)
            {
                return null;
            }
        }
    }
}
