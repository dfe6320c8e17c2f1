/*
 * Holds the settings and events of a Xamarin.Forms WebView for the code that hosts it. Bindable
 * properties carry the HTML body, its colours and the forward-navigation state, and plain flags
 * carry zoom, user-agent, link, resize and bounce options. The host asks CheckNavigation whether a
 * link may be followed and reports loading through HtmlLoadStarted and HtmlLoadFinished, which
 * forward to the subscribed events.
 */
using System;
using Xamarin.Forms;

namespace Gem2Go
{
	public class WebViewRender : WebView
	{
		public bool _LoadMetaData;
		private bool _detectUserAgentData;
		private bool _AllowLinkKlick;
		private bool _NoWebViewResize;
		private bool _NoBounces;

		/// <summary>
		/// Navigating To... set to false to stop Navigation else True or leave as is.
		/// </summary>
		public event NavigateTo OnNavigateTo;

		/// <summary>
		/// Load Process Start.
		/// </summary>
		public event LoadStarted OnLoadStarted;

		/// <summary>
		/// Load Process was Successful.
		/// </summary>
		public event LoadFinished OnLoadFinished;

		/// <summary>
		/// Fills the available width and starts with a height request of 16.
		/// </summary>
		public WebViewRender()
		{
			HorizontalOptions = LayoutOptions.FillAndExpand;
			HeightRequest = 16;
		}

		public static readonly BindableProperty HtmlBodyContentProperty =
			BindableProperty.Create(nameof(HtmlBodyContent), typeof(string), typeof(WebViewRender), null, BindingMode.OneWay);

		public string HtmlBodyContent
		{
			get { return (string)GetValue(HtmlBodyContentProperty); }
			set
			{
				// This rewrite runs only in this setter, so a value set through SetValue or a
				// binding is stored unchanged.
				if (value != null)
					value = value.Replace("href=\"http://#", "href=\"gem2go://");
				SetValue(HtmlBodyContentProperty, value);
			}
		}

		public static readonly BindableProperty HtmlForegroundColorProperty =
			BindableProperty.Create(nameof(HtmlForegroundColor), typeof(string), typeof(WebViewRender), null, BindingMode.OneWay);

		public string HtmlForegroundColor
		{
			get { return (string)GetValue(HtmlForegroundColorProperty); }
			set { SetValue(HtmlForegroundColorProperty, value); }
		}

		public static readonly BindableProperty HtmlBackgroundColorProperty =
			BindableProperty.Create(nameof(HtmlBackgroundColor), typeof(string), typeof(WebViewRender), null, BindingMode.OneWay);

		public string HtmlBackgroundColor
		{
			get { return (string)GetValue(HtmlBackgroundColorProperty); }
			set { SetValue(HtmlBackgroundColorProperty, value); }
		}

		/// <summary>
		/// OneWayToSource sends the value from the view out to the bound source, starting from
		/// false.
		/// </summary>
		public static readonly BindableProperty CanGoForwardProperty =
			 BindableProperty.Create(nameof(CanGoForward), typeof(bool), typeof(WebViewRender), false, BindingMode.OneWayToSource);
		public bool CanGoForward
		{
			get { return (bool)GetValue(CanGoForwardProperty); }
			set { SetValue(CanGoForwardProperty, value); }
		}

		public bool LoadMetaData
		{
			get { return _LoadMetaData; }
			set { _LoadMetaData = value; }
		}

		public string UserAgentData { get; set; }

		/// <summary>
		/// Zoomcontrols on or off.
		/// </summary>
		public bool AllowZoom { get; set; }

		/// <summary>
		/// Extra JavaScript to be loaded.
		/// </summary>
		public string ExtraScripts { get; set; }

		/// <summary>
		/// Detect UserAgentData from Browser.
		/// </summary>
		public bool DetectUserAgentData
		{
			get { return _detectUserAgentData; }
			set { _detectUserAgentData = value; }
		}

		/// <summary>
		/// Allow Links to be Klick.
		/// </summary>
		public bool AllowLinkKlick
		{
			get { return _AllowLinkKlick; }
			set { _AllowLinkKlick = value; }
		}

		public bool NoWebViewResize
		{
			get { return _NoWebViewResize; }
			set { _NoWebViewResize = value; }
		}

		/// <summary>
		/// Returns true when AllowLinkKlick is off or no handler is attached; otherwise it returns
		/// the handler's answer, and with several handlers only the last one's result counts.
		/// </summary>
		public bool CheckNavigation(Uri to)
		{
			return !AllowLinkKlick || OnNavigateTo == null || OnNavigateTo(this, to);
		}

		public void HtmlLoadStarted()
		{
			// Passes a null Uri, and HtmlLoadFinished does the same, so handlers cannot read the
			// address from these events.
			if (OnLoadStarted != null) OnLoadStarted(this, null);
		}

		public void HtmlLoadFinished()
		{
			if (OnLoadFinished != null) OnLoadFinished(this, null);
		}

		/// <summary>
		/// A NavigateTo handler returns false to stop the navigation.
		/// </summary>
		public delegate bool NavigateTo(object sender, Uri to);
		public delegate void LoadStarted(object sender, Uri to);
		public delegate void LoadFinished(object sender, Uri to);

		public bool NoBounces
		{
			get { return _NoBounces; }
			set { _NoBounces = value; }
		}
	}
}
