namespace gem2go.data.json
{
    /// <summary>
    /// The layouts of a kiosk timeline (jsonKioskTimeline.layouttypid) that split the screen into
    /// two panes: side by side, or one above the other. Any other id shows one pane. The numbers
    /// are this project's protocol (the content server stand-in sends them).
    /// </summary>
    public enum LayoutType
    {
        TimelineTwoLinesVertical = 2,
        TimelineTwoLinesVerticalAfterHorizontal = 3
    }
}
