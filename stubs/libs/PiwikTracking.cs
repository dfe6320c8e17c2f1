// Stand-in for the Piwik (Matomo) analytics tracker of the original app: the analytics service is
// not rebuilt here. It sends nothing; it only keeps what the app gives it.
using System.Collections.Generic;

namespace gem2go.data
{
    /// <summary>
    /// Analytics tracker stand-in: keeps the tracker setup and the tracked actions, sends nothing.
    /// </summary>
    public class PiwikTracking
    {
        /// <summary>
        /// signedIn: created again after the user signed in (userAuthentificationDetailView).
        /// </summary>
        public PiwikTracking(bool signedIn)
        {
            SignedIn = signedIn;
        }

        public bool SignedIn { get; }
        public string MobileName { get; private set; }
        public int SiteId { get; private set; }
        public string Domain { get; private set; }
        public int AppId { get; private set; }
        public string PushAction { get; private set; }

        /// <summary>
        /// The tracked actions as "url | action | link".
        /// </summary>
        public List<string> TrackedActions { get; } = new List<string>();

        /// <summary>
        /// Sets the tracker up for a municipality: its name and site id, its domain, the screen
        /// size, the browser's user agent, the app id and how the app was opened (push, beacon
        /// or null).
        /// </summary>
        public void setupTracker(string mobileName, int siteId, string domain, int width, int height, string userAgent, int appId, string pushAction)
        {
            MobileName = mobileName;
            SiteId = siteId;
            Domain = domain;
            AppId = appId;
            PushAction = pushAction;
        }

        public void trackAction(string url, string action, string link)
        {
            lock (TrackedActions)
                TrackedActions.Add(url + " | " + action + " | " + link);
        }
    }
}
