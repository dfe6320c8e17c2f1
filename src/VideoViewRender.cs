/*
 * A black-backgrounded view with no playback logic of its own. Callers request actions through
 * methods that raise the ReleasePlayer and ScrollTo events or invoke StopAction, and these do
 * nothing when no handler is attached. FileSource is a bindable string that defaults to empty.
 */
using System;
using Xamarin.Forms;

namespace Gem2Go
{
    public class VideoViewRender : View
    {
        public VideoViewRender ()
        {
			BackgroundColor = Color.Black;
        }

		public delegate void ReleasePlayerDelegate(object sender, EventArgs e);
		public event ReleasePlayerDelegate ReleasePlayer;
		protected void OnReleasePlayer(object sender, EventArgs e)
		{
			if (ReleasePlayer != null)
			{
				ReleasePlayer(sender, e);
			}
		}

		/// <summary>
		/// Raises ReleasePlayer with this view as the sender.
		/// </summary>
		public void ReleaseVideoPlayer ()
		{			
			OnReleasePlayer (this, new EventArgs ());
		}

		public delegate void ScrollToDelegate(object sender, EventArgs e);
		public event ScrollToDelegate ScrollTo;
		protected void OnScrollTo(object sender, EventArgs e)
		{
			if (ScrollTo != null)
			{
				ScrollTo(sender, e);
			}
		}

		public void IsScrolling()
		{			
            OnScrollTo(this, new EventArgs ());
		}

		public Action StopAction;

		/// <summary>
		/// Does nothing while StopAction is unset.
		/// </summary>
		public void Stop()
		{
			if (StopAction != null) {
				StopAction ();
			}
		}

		public static readonly BindableProperty FileSourceProperty = BindableProperty.Create(nameof(FileSource), typeof(string), typeof(VideoViewRender), string.Empty);

		public string FileSource
		{
			get { return (string)GetValue(FileSourceProperty); }
			set { SetValue(FileSourceProperty, value); }
		}

		public Action HandleFinishedLoadingPlayerAction;
    }
}
