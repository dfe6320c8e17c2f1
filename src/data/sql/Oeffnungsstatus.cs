namespace gem2go.data.sql
{
    /// <summary>
    /// Whether a place (directory entry, municipal business, POI) is open right now, as the
    /// server reports it. The callers spell the values two ways: open/closed/keinestatus
    /// (gelbeseiteDetailView) and Open/Closed/NA/NotSet (poi, business and municipality info
    /// pages); each lower-case or alias name stands for the same value.
    /// </summary>
    public enum Oeffnungsstatus
    {
        NotSet = 0,
        Open = 1,
        Closed = 2,

        NA = NotSet,
        keinestatus = NotSet,
        open = Open,
        closed = Closed
    }
}
