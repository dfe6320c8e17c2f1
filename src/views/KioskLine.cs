/*
 * Holds the state of one kiosk line: its timeline item list and current timeline item, its kiosk
 * items and current item, a running or stopped status, flags and a timer value for loading the
 * next item, and the layout, image and tap recognizer it displays with.
 */
using System.Collections.Generic;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;

using Xamarin.Forms;

namespace Gem2Go.views
{
	public class KioskLine
	{
		#region Enumerations
		public enum Status
		{ 
			Running,
			Stopped
		}
		
		public enum LoadTimelineItem
		{ 
			Yes,
			No,
			Skip,
			TimeLineModified
		}
        #endregion
        public KioskLine()
        { 
        
        }

		public List<gem2go.data.json.jsonKioskTimelineItem> currentTimelineItemList = null;

		public List<kioskItem> KioskItems { get; set; }

		public kioskItem CurrentKioskItem { get; set; }

		public jsonKioskTimelineItem currentTimelineItem = null;

		public Status eStatus = Status.Running;

        public LoadTimelineItem eLoadTimelineItem = LoadTimelineItem.Yes;

        public int nextTimer = -1;

		public bool loadNextItem = true;

		public AbsoluteLayout al;
		public CachedImage curImage;
		public TapGestureRecognizer tgr;
	}
}
