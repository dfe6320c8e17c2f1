using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// One timeline of a kiosk playlist: its layout (layouttypid, a LayoutType; any other id shows
    /// one pane) and its entries. Null entries end the timeline at once.
    /// </summary>
    public class jsonKioskTimeline : jsonDataItem
    {
        public int layouttypid { get; set; }
        public List<jsonKioskTimelineItem> timelineitem { get; set; }
    }
}
