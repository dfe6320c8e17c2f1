using System;

namespace gem2go.data.sql
{
    /// <summary>
    /// The user's login at a municipality: the session the server gave, for whom and when;
    /// one per municipality.
    /// </summary>
    public class userLoging
    {
        public int Gnr { get; set; }
        public string SessionId { get; set; }
        public string UserName { get; set; }
        public DateTime LastLoggedIn { get; set; }
    }
}
