/*
 * Nested enums of the MainPage partial class: a flag set for bar buttons and two plain selectors,
 * one for tappable images and one for top bar variants.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using Syncfusion.Licensing;
using System;
using Xamarin.Forms;
using ZXing.Mobile;
using CarouselView.FormsPlugin.Abstractions;

namespace Gem2Go.views
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Each value is its own bit, so buttons combine with | and are tested with &amp;. None (0)
        /// means no button, and the Active bits mark map or search separately from their plain
        /// bits.
        /// </summary>
        [Flags]
        public enum BarButtons
        {
            None = 0x00,
            ButtonMap = 0x01,
            ButtonSearch = 0x02,
            ButtonHome = 0x04,
            ButtonNotification = 0x08,
            ButtonMapActive = 0x10,
            ButtonSearchActive = 0x20
        }

        private enum TapImageType
        {
            Icon,
            BackButton,
            MenuButton,
            MapButton,
            SearchButton,
            SettingsButton,
            HomeButton,
            NotificationButton,
            NotificationCenter,
            SwitchLanguage
        }

        private enum TopBarType
        {
            MenuBar,
            IndivBar,
            GemeindeBar
        }
    }
}
