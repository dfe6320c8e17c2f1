namespace gem2go.data.json
{
    /// <summary>
    /// The pane a kiosk timeline entry plays in (jsonKioskTimelineItem.positiontypid) in a
    /// two-pane layout: MEDIUM the first pane, LARGE_RIGHT the second. The numbers are this
    /// project's protocol (the content server stand-in sends them).
    /// </summary>
    public enum kachelgruppen_position
    {
        MEDIUM = 1,
        LARGE_RIGHT = 2
    }
}
