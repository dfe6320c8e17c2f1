/*
 * Static helpers that turn enum keys into sizes, fonts and colors for Xamarin.Forms controls. Each
 * size is computed at call time from the shared static container width and height, and text sizes
 * also use the font factor. Those values must therefore be set before any control is built, and a
 * control styled earlier keeps its values when they change later. Text scales linearly with
 * container width against a 640-unit reference; most image, icon and spacing sizes are fractions
 * of container width or height, with some fixed values and caps. Colors come from one of five
 * fixed palettes chosen by the running edition, and the label, icon and image helpers call
 * getLayoutColor for their tinted parts.
 */
using System;
using System.Linq;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;

namespace Gem2Go
{
    /// <summary>
    /// Every member is static and there is no instance state. The container and font properties are
    /// process-wide, so changing one affects every later call from any page, but not controls that
    /// were already styled.
    /// </summary>
    public class LayoutSettings
    {
        /// <summary>
        /// Keys for getLayoutLabel. Every member has a case there (the notification Title and Date
        /// share one), which picks a base size and font that are later scaled by container width.
        /// </summary>
        public enum LabelLayout
        {
            LabelDetailHeaderTitle,
            LabelDetailHeaderSubTitle,
            LabelDetailActionText,
            LabelDetailAction,
            LabelDetailActionSmall,
            LabelDetailHeaderBlock,
            LabelDetailViewText,
            LabelDetailViewTextBold,
            LabelFavoriteView,
            LabelGemeindeStart,
            LabelTopNews,
            LabelInstanceHeader,
            LabelListHeader,
            LabelListItem,
            LabelListSubItem,
            LabelListSubItemItalic,
            LabelFormInputLabel,
            LabelDropDownItem,
            LabelMenuGroup,
            LabelMenuItem,
            LabelFotoOverlay,
            LabelListDateItem,
            LabelGemeindeStartEntdecken,
            LabelGemeindeStartTopUsed,
            LabelDetailViewTable,
            LabelDetailViewTableBold,
            LabelNotificationBadge,
            LabelNotificationTitle,
            LabelNotificationSubTitle,
            LabelNotificationDate,
            LabelNotificationSubDate,
            LabelNotificationText,
            LabelFontAwesomeRegularSubList,
            LabelFontAwesomeSolidSubList,
            LabelFontAwesomeSolidActionStar,
            LabelRatingHeader,
            LabelRatingText,
            LabelRatingSolidStar,
            LabelListRankingItem,
            LabelKioskGemeindeName,
            LabelQrCodeScanner,
            LabelFilterActionLarger
        }

        /// <summary>
        /// Keys for getFontAwesomeIconsLabel. Most come in Regular, Solid and Light triples that
        /// share one case and differ only in the glyph font style chosen inside it.
        /// </summary>
        public enum IconTextLabelLayout
        {
			IconTextLabelFontAwesomeRegularBottomBar,
            IconTextLabelFontAwesomeSolidBottomBar,
            IconTextLabelFontAwesomeLightSettings,
            IconTextLabelFontAwesomeLightSettingIcon,
            IconTextLabelFontAwesomeLightSettingIconAktiv,
            IconTextLabelFontAwesomeRegularBackButton,
            IconTextLabelFontAwesomeSolidAction,
            IconTextLabelFontAwesomeRegularAction,
            IconTextLabelFontAwesomeLightAction,
            IconTextLabelFontAwesomeRegularBigAction,
            IconTextLabelFontAwesomeSolidBigAction,
            IconTextLabelFontAwesomeLightBigAction,
            IconTextLabelFontAwesomeRegularListIcon,
            IconTextLabelFontAwesomeSolidListIcon,
            IconTextLabelFontAwesomeLightListIcon,
            IconTextLabelFontAwesomeRegularListIconLarge,
            IconTextLabelFontAwesomeSolidListIconLarge,
            IconTextLabelFontAwesomeLightListIconLarge,
            IconTextLabelFontAwesomeLightActionClose,
			IconTextLabelFontAwesomeRegularActionRight,
			IconTextLabelFontAwesomeRegularActionGridIcon,
			IconTextLabelFontAwesomeSolidActionGridIcon,
			IconTextLabelFontAwesomeLightActionGridIcon,
            IconTextLabelFontAwesomeRegularMapIconStatic,
            IconTextLabelFontAwesomeSolidMapIconStatic,
            IconTextLabelFontAwesomeLightMapIconStatic
        }

        /// <summary>
        /// Palette slots resolved by getLayoutColor. Each of the five palette methods has a case
        /// for all 23 members.
        /// </summary>
        public enum LayoutColor
        {
			BackgroundBottom,
            BackgroundTop,
            BackgroundAction,
            BackgroundTitle1,
            BackgroundTitle2,
            BackgroundSearch,
            BackgroundMenuTop,
            BackgroundMenu,
            ActionForeground,
            CircledImageBorder,
            TextColor1,
            TextColor2,
            MenuColor,
            MenuColorTop,
            MenuGroup,
            MenuGroupTop,
            ImageBorderColor,
			TerminFilterAktivTextColor,
            BackgroundTableHeader,
            IconColor,
            BadgeColor,
            IconColorBotBar,
            ActionButtonFillColor,
        }

        /// <summary>
        /// Slots for getLayoutHeight. Every member is handled there, mostly as a fraction of
        /// container height, with a few fixed or width-based values.
        /// </summary>
        public enum LayoutHeight
        {
            ActionRow,
            TopBottomBar,
            ListImage,
            ListItem,
            ListSpacingTop,
            ImageThird,
            ImageHighLight,
            TitleHighLight,
            DetailImage,
            DetailHeader,
            DropDownItem,
            SearchStack,
            MenuGroupTop,
            MenuGroupBot,
            MenuImage,
            DetailSpacingTop,
            DetailSpacingBot,
            ListSearchBarHeight,
            HotButton
        }

        /// <summary>
        /// Slots for setLayoutImage; all 15 members have a case there.
        /// </summary>
        public enum LayoutImage
        {
			ListImage,
            ListIcon,
            SubListImage,
            TopBotBarImage,
            ActionGridButton,
			HighLight,
            ActionHotButton,
			ActionHotButtonTransparent,
            MenuItem,
            ExtLogo,
            MapIconsStatic,
            MoreImage,
            BadgeIcon,
            CloseImage,
            ProImageList,
        }

        /// <summary>
        /// Slots for getLayoutWidth. All 13 members are handled there, mostly as fractions of
        /// container width and otherwise as fixed values.
        /// </summary>
        public enum LayoutWidth
        {
            ContentSpacingLeft,
            ContentSpacingRight,
            BotTopButtonContainer,
            ActionCol,
            ListImage,
            SubListImage,
			ListIcon,
            ListSwitch,
            ExtLogo,
            ActionGridIconCol,
			ListWidthIcons,
            MenuImage,
            HotButton,
        }

        /// <summary>
        /// Starts at 1.0 rather than 0, so until a caller sets it, width-based sizes come out tiny
        /// instead of zero. For example, ListImage is 0.125 units wide, and the positive-size guard
        /// in the ImageThird case still passes.
        /// </summary>
        private static double _appContainerWidth = 1.0;
        public static double appContainerWidth
        {
            get { return _appContainerWidth; }
            set { _appContainerWidth = value; }
        }

        /// <summary>
        /// Also defaults to 1.0. Height-based slots read it on every call, so a value set later
        /// only affects controls sized after the change.
        /// </summary>
        private static double _appContainerHeight = 1.0;
        public static double appContainerHeight
        {
            get { return _appContainerHeight; }
            set { _appContainerHeight = value; }
        }

        private static double _appDisplayDensity = 1.0;
        public static double appDisplayDensity
        {
            get { return _appDisplayDensity; }
            set { _appDisplayDensity = value; }
        }

        /// <summary>
        /// Multiplies every size produced by getLayoutLabel and getWebRendererFontsize; 1.0 leaves
        /// them unchanged. Icon labels, images and layout heights do not read it, so raising it
        /// enlarges text but not icons or row heights.
        /// </summary>
        private static double _fontSkaleFaktor = 1.0;
        public static double fontSkaleFaktor
        {
            get { return _fontSkaleFaktor; }
            set { _fontSkaleFaktor = value; }
        }

        /// <summary>
        /// Sizes and styles an existing Image in place; nothing is returned and each case returns
        /// right after its settings. Cases that do not set Aspect leave the image's current Aspect.
        /// Border and fill colors are only touched when the image is a CircledImage, so a plain
        /// Image receives only sizes.
        /// </summary>
        public static void setLayoutImage(Image img, LayoutImage mode)
        {

            switch (mode)
            {
				// Width is 25% of container width capped at 300, and height is half the width.
				// Width 1080 gives 270 by 135; width 1440 gives 360, capped to 300, so 300 by 150.
				case LayoutImage.ExtLogo:
					img.WidthRequest = Math.Min(300.0, appContainerWidth * 0.25);
                    img.HeightRequest = (img.WidthRequest / 2.0);
					img.Aspect = Aspect.AspectFit; 
					return;
                // A fixed 70 by 70 square independent of the container. This equals
                // getLayoutHeight(ListImage), while getLayoutWidth(SubListImage) reserves 85,
                // which is 15 wider.
                case LayoutImage.SubListImage:
                    img.WidthRequest = 70;
                    img.HeightRequest = 70;

                    if (img is CircledImage)
                        (img as CircledImage).BorderColor = Color.Black;

					img.Aspect = Aspect.AspectFill; 
					return;
				// A square of 12.5% of container width, e.g. 135 by 135 at width 1080. The column
				// from getLayoutWidth(ListImage) is 17.2% of width, about 185.76 at 1080.
				case LayoutImage.ListImage:
					img.WidthRequest = appContainerWidth * 0.125;
					img.HeightRequest = appContainerWidth * 0.125;

					if (img is CircledImage)
						(img as CircledImage).BorderColor = Color.Black;

					img.Aspect = Aspect.AspectFill; 
					return;
                // A square of 5% of container height: 96 by 96 at height 1920. This matches the
                // glyph size of the bottom-bar icon labels.
                case LayoutImage.TopBotBarImage:
                    img.WidthRequest = appContainerHeight * 0.05;
                    img.HeightRequest = img.WidthRequest;

                    return;
                // A square of 2.9% of container height, about 55.68 at height 1920. This is the
                // same factor used for the list-icon glyph size in getFontAwesomeIconsLabel.
                case LayoutImage.ListIcon:
                    img.WidthRequest = img.HeightRequest = appContainerHeight * 0.029;
                    return;
                case LayoutImage.MenuItem:
                    // One fifth of width, capped at 160, then truncated to an int. Width 700 gives
                    // 140, width 703 gives 140.6 truncated to 140, and width 1080 gives 216 capped
                    // to 160. getLayoutHeight(MenuImage) caps at 200 and does not truncate, so at
                    // 1080 a 160 image sits in a 200 slot.
                    var miWidth = (int)Math.Min(appContainerWidth / 5.0, 160.0);
                    img.WidthRequest = miWidth;
                    img.HeightRequest = miWidth;
                    return;
                // Aspect is set before the size; the square is 4.1% of container height, 78.72 at
                // height 1920.
                case LayoutImage.ActionGridButton:
					img.Aspect = Aspect.AspectFit; 
                    img.WidthRequest = img.HeightRequest = appContainerHeight * 0.041;
                    return;
                // Spans the full container width at 22% of height, the same fraction
                // getLayoutHeight(ImageHighLight) returns, e.g. 422.4 at height 1920.
                case LayoutImage.HighLight:
                    img.Aspect = Aspect.AspectFill;
                    img.HeightRequest = appContainerHeight * 0.22;
                    img.WidthRequest = appContainerWidth;
                    return;
				// A square of 13.6% of container width, 146.88 at width 1080. A CircledImage is
				// filled with the current palette's ActionButtonFillColor, so the fill follows the
				// edition.
				case LayoutImage.ActionHotButton:
					img.Aspect = Aspect.AspectFit;
                    img.HeightRequest = appContainerWidth * 0.136;
                    img.WidthRequest = img.HeightRequest;
                    
					if (img is CircledImage)
                        (img as CircledImage).FillColor = getLayoutColor(LayoutSettings.LayoutColor.ActionButtonFillColor);
					
					return;
					
				// Same size as ActionHotButton, but a CircledImage gets a transparent fill instead
				// of the palette color.
				case LayoutImage.ActionHotButtonTransparent:
					img.Aspect = Aspect.AspectFit;
					img.HeightRequest = appContainerWidth * 0.136;
					img.WidthRequest = img.HeightRequest;

					if (img is CircledImage)
					{
						(img as CircledImage).FillColor = Color.Transparent;
					}
					return;
				
				// A square of 9% of container width, 97.2 at width 1080, filled with
				// ActionButtonFillColor when the image is a CircledImage.
				case LayoutImage.MapIconsStatic:
                    img.Aspect = Aspect.AspectFit;
                    img.HeightRequest = appContainerWidth * 0.09;
                    img.WidthRequest = img.HeightRequest;

                    if (img is CircledImage)
                        (img as CircledImage).FillColor = getLayoutColor(LayoutSettings.LayoutColor.ActionButtonFillColor);

                    return;

                // Width is 7.5% of container height and height is two thirds of that width (3:2),
                // e.g. 144 by 96 at height 1920.
                case LayoutImage.MoreImage:
                    img.WidthRequest = appContainerHeight * 0.075;
                    img.HeightRequest = img.WidthRequest / 1.5;
                    return;

                // A square of 3% of container height, 57.6 at height 1920.
                case LayoutImage.BadgeIcon:
                    img.WidthRequest = appContainerHeight * 0.03;
                    img.HeightRequest = img.WidthRequest;
                    return;
                    
                // Same 3:2 size as MoreImage; a CircledImage is filled with the palette's
                // IconColor rather than the action fill color.
                case LayoutImage.CloseImage:
                    
                    img.WidthRequest = appContainerHeight * 0.075;
                    img.HeightRequest = img.WidthRequest / 1.5;

                    if (img is CircledImage)
                        (img as CircledImage).FillColor = getLayoutColor(LayoutSettings.LayoutColor.IconColor);
                    return;
                // 10% by 8% of container width, so 108 by 86.4 at width 1080. This case uses break
                // instead of return, which ends the method the same way because nothing follows
                // the switch.
                case LayoutImage.ProImageList:
                    img.WidthRequest = appContainerWidth * 0.1;
                    img.HeightRequest = appContainerWidth * 0.08;
                    img.Aspect = Aspect.AspectFill;
                    break;
            }
        }

        /// <summary>
        /// Edition checks run in order and the first match wins. The WellatroLand and SOLNOREN groups
        /// are checked before IndependentGnr 2337, so that municipality only gets its own palette
        /// under the other editions, and TVBRalsaZa only applies when none of the earlier checks
        /// match.
        /// </summary>
        public static Color getLayoutColor(LayoutColor mode)
        {
            // App.ApplicationRunAs and App.IndependentGnr are read on every call, so a color
            // already applied to a control keeps the palette that was active at that time.
            if (App.ApplicationRunAs == App.AppRunAs.WellatroLand)
                return GetTerraColors(mode);
            if (App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell || App.ApplicationRunAs == App.AppRunAs.CompanyGreen)
                return GetSOLNORENColors(mode);
            if (App.IndependentGnr == 2337)
                return GetBriretiaItalyColors(mode);
            if (App.ApplicationRunAs == App.AppRunAs.IxraLio)
                return GetTVBBad(mode);
            
            return GetMainGemeindeColors(mode);
        }

        /// <summary>
        /// One of five palettes. Each maps all 23 LayoutColor keys, so the White default is reached
        /// only by a value cast outside the enum. A new LayoutColor member needs a case in every
        /// palette method, or it resolves to White under every edition.
        /// </summary>
        private static Color GetTerraColors(LayoutColor mode)
        {
            switch(mode)
            {
                case LayoutColor.TextColor1:
                    return Color.FromHex("000000");
                case LayoutColor.TextColor2:
                    return Color.FromHex("000000");
                case LayoutColor.MenuColorTop:
                    return Color.FromHex("B71133");
                case LayoutColor.MenuColor:
                    return Color.FromHex("B71133");
                case LayoutColor.MenuGroup:
                    return Color.FromHex("B71133");
                case LayoutColor.MenuGroupTop:
                    return Color.FromHex("B71133");
                case LayoutColor.CircledImageBorder:
                    return Color.FromHex("000000");
                case LayoutColor.BackgroundTitle1:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundTitle2:
                    return Color.FromHex("F6F6F6");
                case LayoutColor.BackgroundBottom:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundTop:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundAction:
                    return Color.FromHex("F9B000");
                case LayoutColor.BackgroundMenuTop:
                    return Color.FromHex("F6F6F6");
                case LayoutColor.BackgroundMenu:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundSearch:
                    return Color.FromHex("F3F3F4");
                case LayoutColor.ActionForeground:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.IconColor:
                    return Color.FromHex("d30027");
                case LayoutColor.IconColorBotBar:
                    return Color.FromHex("d30027");
                case LayoutColor.ActionButtonFillColor:
                    return Color.FromHex("f9b011");
                case LayoutColor.BadgeColor:
                    return Color.FromHex("f9b011");
                case LayoutColor.ImageBorderColor:
                    return Color.FromHex("F9B000");
                case LayoutColor.TerminFilterAktivTextColor:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundTableHeader:
                    return Color.FromHex("555555");
                default: return Color.White;
            }
        }

        /// <summary>
        /// Used by the three run modes grouped in the second check of getLayoutColor. It has the
        /// same keys as GetTerraColors and differs only in the hex values.
        /// </summary>
        private static Color GetSOLNORENColors(LayoutColor mode)
        {
            switch(mode)
            {
                case LayoutColor.TextColor1:
                    return Color.FromHex("000000");
                case LayoutColor.TextColor2:
                    return Color.FromHex("000000");
                case LayoutColor.MenuColorTop:
                    return Color.FromHex("9C8C00");
                case LayoutColor.MenuColor:
                    return Color.FromHex("9C8C00");
                case LayoutColor.MenuGroup:
                    return Color.FromHex("9C8C00");
                case LayoutColor.MenuGroupTop:
                    return Color.FromHex("9C8C00");
                case LayoutColor.CircledImageBorder:
                    return Color.FromHex("000000");
                case LayoutColor.BackgroundTitle1:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundTitle2:
                    return Color.FromHex("F6F6F6");
                case LayoutColor.BackgroundBottom:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundTop:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundAction:
                    return Color.FromHex("F6F6F6");
                case LayoutColor.BackgroundMenuTop:
                    return Color.FromHex("F6F6F6");
                case LayoutColor.BackgroundMenu:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundSearch:
                    return Color.FromHex("F3F3F4");
                case LayoutColor.ActionForeground:
                    return Color.FromHex("9C8C00");
                case LayoutColor.IconColor:
                    return Color.FromHex("b9ce02");
                case LayoutColor.IconColorBotBar:
                    return Color.FromHex("b9ce02");
                case LayoutColor.ActionButtonFillColor:
                    return Color.FromHex("b8cd05");
                case LayoutColor.BadgeColor:
                    return Color.FromHex("9c8c00");
                case LayoutColor.ImageBorderColor:
                    return Color.FromHex("9C8C00");
                case LayoutColor.TerminFilterAktivTextColor:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundTableHeader:
                    return Color.FromHex("555555");
                default: return Color.White;
            }
        }

        /// <summary>
        /// Selected by the App.IndependentGnr check. Nearly every tinted slot, from menu colors to
        /// icon, badge and fill colors, uses one shared value here.
        /// </summary>
        private static Color GetBriretiaItalyColors(LayoutColor mode)
        {
            switch(mode)
            {
                case LayoutColor.TextColor1:
                    return Color.FromHex("000000");
                case LayoutColor.TextColor2:
                    return Color.FromHex("000000");
                case LayoutColor.MenuColorTop:
                    return Color.FromHex("0a6637");
                case LayoutColor.MenuColor:
                    return Color.FromHex("0a6637");
                case LayoutColor.MenuGroup:
                    return Color.FromHex("0a6637");
                case LayoutColor.MenuGroupTop:
                    return Color.FromHex("0a6637");
                case LayoutColor.CircledImageBorder:
                    return Color.FromHex("000000");
                case LayoutColor.BackgroundTitle1:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundTitle2:
                    return Color.FromHex("F6F6F6");
                case LayoutColor.BackgroundBottom:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundTop:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundAction:
                    return Color.FromHex("F6F6F6");
                case LayoutColor.BackgroundMenuTop:
                    return Color.FromHex("F6F6F6");
                case LayoutColor.BackgroundMenu:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundSearch:
                    return Color.FromHex("F3F3F4");
                case LayoutColor.ActionForeground:
                    return Color.FromHex("0a6637");
                case LayoutColor.IconColor:
                    return Color.FromHex("0a6637");
                case LayoutColor.IconColorBotBar:
                    return Color.FromHex("0a6637");
                case LayoutColor.ActionButtonFillColor:
                    return Color.FromHex("0a6637");
                case LayoutColor.BadgeColor:
                    return Color.FromHex("0a6637");
                case LayoutColor.ImageBorderColor:
                    return Color.FromHex("0a6637");
                case LayoutColor.TerminFilterAktivTextColor:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundTableHeader:
                    return Color.FromHex("555555");
                default: return Color.White;
            }
        }

        /// <summary>
        /// Selected when App.ApplicationRunAs is IxraLio and no earlier check matched. Like
        /// GetBriretiaItalyColors, it uses one value for almost every tinted slot.
        /// </summary>
        private static Color GetTVBBad(LayoutColor mode)
        {
            switch(mode)
            {
                case LayoutColor.TextColor1:
                    return Color.FromHex("000000");
                case LayoutColor.TextColor2:
                    return Color.FromHex("000000");
                case LayoutColor.MenuColorTop:
                    return Color.FromHex("009BD5");
                case LayoutColor.MenuColor:
                    return Color.FromHex("009BD5");
                case LayoutColor.MenuGroup:
                    return Color.FromHex("009BD5");
                case LayoutColor.MenuGroupTop:
                    return Color.FromHex("009BD5");
                case LayoutColor.CircledImageBorder:
                    return Color.FromHex("000000");
                case LayoutColor.BackgroundTitle1:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundTitle2:
                    return Color.FromHex("F6F6F6");
                case LayoutColor.BackgroundBottom:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundTop:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundAction:
                    return Color.FromHex("F6F6F6");
                case LayoutColor.BackgroundMenuTop:
                    return Color.FromHex("F6F6F6");
                case LayoutColor.BackgroundMenu:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundSearch:
                    return Color.FromHex("F3F3F4");
                case LayoutColor.ActionForeground:
                    return Color.FromHex("009BD5");
                case LayoutColor.IconColor:
                    return Color.FromHex("009BD5");
                case LayoutColor.IconColorBotBar:
                    return Color.FromHex("009BD5");
                case LayoutColor.ActionButtonFillColor:
                    return Color.FromHex("009BD5");
                case LayoutColor.BadgeColor:
                    return Color.FromHex("009BD5");
                case LayoutColor.ImageBorderColor:
                    return Color.FromHex("009BD5");
                case LayoutColor.TerminFilterAktivTextColor:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundTableHeader:
                    return Color.FromHex("555555");
                default: return Color.White;
            }
        }

        /// <summary>
        /// The fallback palette for any edition not matched earlier in getLayoutColor. Unlike the
        /// single-tint palettes, its icon, bottom-bar icon, button fill and badge colors use
        /// several close but separate values.
        /// </summary>
        private static Color GetMainGemeindeColors(LayoutColor mode)
        {
            switch(mode)
            {
                case LayoutColor.TextColor1:
                    return Color.FromHex("000000");
                case LayoutColor.TextColor2:
                    return Color.FromHex("000000");
                case LayoutColor.MenuColorTop:
                    return Color.FromHex("B71133");
                case LayoutColor.MenuColor:
                    return Color.FromHex("B71133");
                case LayoutColor.MenuGroup:
                    return Color.FromHex("B71133");
                case LayoutColor.MenuGroupTop:
                    return Color.FromHex("B71133");
                case LayoutColor.CircledImageBorder:
                    return Color.FromHex("000000");
                case LayoutColor.BackgroundTitle1:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundTitle2:
                    return Color.FromHex("F6F6F6");
                case LayoutColor.BackgroundBottom:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundTop:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundAction:
                    return Color.FromHex("F6F6F6");
                case LayoutColor.BackgroundMenuTop:
                    return Color.FromHex("F6F6F6");
                case LayoutColor.BackgroundMenu:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundSearch:
                    return Color.FromHex("F3F3F4");
                case LayoutColor.ActionForeground:
                    return Color.FromHex("B71133");
                case LayoutColor.IconColor:
                    return Color.FromHex("d30027");
                case LayoutColor.IconColorBotBar:
                    return Color.FromHex("b70e33");
                case LayoutColor.ActionButtonFillColor:
                    return Color.FromHex("d50228");
                case LayoutColor.BadgeColor:
                    return Color.FromHex("b70e33");
                case LayoutColor.ImageBorderColor:
                    return Color.FromHex("b71133");
                case LayoutColor.TerminFilterAktivTextColor:
                    return Color.FromHex("FFFFFF");
                case LayoutColor.BackgroundTableHeader:
                    return Color.FromHex("555555");
                default: return Color.White;
            }
        }

        /// <summary>
        /// Returns a new Button on each call, with fixed gray background and white text. It uses no
        /// palette color and no size scaling.
        /// </summary>
        public static Button getLayoutButton()
        {
            var btn = new Button();
            btn.BackgroundColor = Color.Gray;
            btn.TextColor = Color.White;
            return btn;
        }

        /// <summary>
        /// Styles the given label, or a new TextLabel when null, and returns that same instance.
        /// Only TextColor is reset before the switch. Alignment, options, LineBreakMode, Lines,
        /// BackgroundColor and Text set by an earlier mode stay on a reused label unless the new
        /// mode overwrites them. Cases only pick a base size, a font and a few properties; the real
        /// font size is computed once after the switch.
        /// </summary>
        public static TextLabel getLayoutLabel(LabelLayout mode, TextLabel lbl = null)
        {
            // These defaults apply only to a mode value with no case below: base 12 and
            // OpenSansRegular.
            double baseFontSize = 12;
            var fontType = TextLabel.FontStyle.OpenSansRegular;

            if (lbl == null)
                lbl = new TextLabel();
            lbl.TextColor = Color.Black;
            
            switch (mode)
            {
                case LabelLayout.LabelFontAwesomeRegularSubList:
                    fontType = TextLabel.FontStyle.FontAwesomeRegular;
                    baseFontSize = 18;
                    break;
                case LabelLayout.LabelFontAwesomeSolidSubList:
                    fontType = TextLabel.FontStyle.FontAwesomeSolid;
                    baseFontSize = 18;
                    break;
                // Also replaces the label's text with the star glyph, overwriting any text on a
                // reused label, and colors it with the palette's IconColor.
                case LabelLayout.LabelFontAwesomeSolidActionStar:
                    fontType = TextLabel.FontStyle.FontAwesomeSolid;
                    baseFontSize = 25;
                    lbl.Text = FontAwesome.FAStar;
                    lbl.TextColor = getLayoutColor(LayoutColor.IconColor);
                    break;
                case LabelLayout.LabelNotificationBadge:
                    lbl.TextColor = Color.White;
                    baseFontSize = 21;
                    fontType = TextLabel.FontStyle.OpenSansBold;
                    lbl.HorizontalTextAlignment = TextAlignment.Center;
                    lbl.VerticalTextAlignment = TextAlignment.Center;
                    break;
                case LabelLayout.LabelQrCodeScanner:
                    lbl.TextColor = Color.White;
                    baseFontSize = 24;
                    fontType = TextLabel.FontStyle.OpenSansBold;
                    lbl.HorizontalTextAlignment = TextAlignment.Center;
                    lbl.VerticalTextAlignment = TextAlignment.Center;
                    break;
				case LabelLayout.LabelDetailActionText:
					baseFontSize = 21;
					lbl.TextColor = getLayoutColor(LayoutColor.ActionForeground);
					lbl.HorizontalOptions = LayoutOptions.Center;
					lbl.HorizontalTextAlignment = TextAlignment.Center;
					break;
                case LabelLayout.LabelNotificationTitle:
                // Title and Date share this case and are styled identically, including tail
                // truncation of text that does not fit.
                case LabelLayout.LabelNotificationDate:
					baseFontSize = 21;
					lbl.TextColor = getLayoutColor(LayoutColor.ActionForeground);
					fontType = TextLabel.FontStyle.OpenSansBold;
					lbl.VerticalOptions = LayoutOptions.Center;
					lbl.HorizontalOptions = LayoutOptions.Center;
                    lbl.HorizontalTextAlignment = TextAlignment.Center;
                    lbl.LineBreakMode = LineBreakMode.TailTruncation;
					break;
                case LabelLayout.LabelNotificationSubTitle:
                    baseFontSize = 21;
                    fontType = TextLabel.FontStyle.OpenSansBold;
                    lbl.LineBreakMode = LineBreakMode.TailTruncation;
                    lbl.VerticalOptions = LayoutOptions.Center;
                    lbl.HorizontalOptions = LayoutOptions.Center;
                    lbl.HorizontalTextAlignment = TextAlignment.Center;
                    break;
                case LabelLayout.LabelNotificationSubDate:
                    baseFontSize = 21;
                    lbl.TextColor = getLayoutColor(LayoutColor.ActionForeground);
                    lbl.HorizontalOptions = LayoutOptions.Center;
                    lbl.HorizontalTextAlignment = TextAlignment.Center;
                    break;
                case LabelLayout.LabelNotificationText:
                    baseFontSize = 18;
                    // Text is limited to three lines, and TailTruncation cuts off whatever does
                    // not fit in them.
                    lbl.Lines = 3;
                    lbl.LineBreakMode = LineBreakMode.TailTruncation;
                    lbl.VerticalOptions = LayoutOptions.Center;
                    lbl.HorizontalOptions = LayoutOptions.Center;
                    lbl.HorizontalTextAlignment = TextAlignment.Center;
                    break;

				// Both detail-action sizes take TextColor2 from the palette; Small uses base 21
				// and the regular one uses base 24.
				case LabelLayout.LabelDetailActionSmall:
					baseFontSize = 21;
					lbl.TextColor = getLayoutColor(LayoutColor.TextColor2);
					break;
                case LabelLayout.LabelDetailAction:
					baseFontSize = 24;
					lbl.TextColor = getLayoutColor(LayoutColor.TextColor2);
					break;
                case LabelLayout.LabelFilterActionLarger:
                    baseFontSize = 24;

                    // Only the TVBRalsaZa edition gets the larger 30 base, which is 30 units on a
                    // 640-wide container.
                    if(App.ApplicationRunAs == App.AppRunAs.IxraLio)
                        baseFontSize = 30;

                    lbl.TextColor = getLayoutColor(LayoutColor.TextColor2);
                    break;
                case LabelLayout.LabelDetailViewText:
                    lbl.TextColor = Color.Black;
                    baseFontSize = 21;
                    break;
                // The two table cell modes differ only in the bold font. Both fill the available
                // width, center the text and set an explicit white background.
                case LabelLayout.LabelDetailViewTableBold:
                    lbl.TextColor = Color.Black;
                    lbl.BackgroundColor = Color.White;
                    lbl.HorizontalOptions = LayoutOptions.FillAndExpand;
                    lbl.HorizontalTextAlignment = TextAlignment.Center;
                    fontType = TextLabel.FontStyle.OpenSansBold;
                    baseFontSize = 21;
                    break;
                case LabelLayout.LabelDetailViewTable:
                    lbl.TextColor = Color.Black;
                    lbl.BackgroundColor = Color.White;
                    lbl.HorizontalOptions = LayoutOptions.FillAndExpand;
                    lbl.HorizontalTextAlignment = TextAlignment.Center;
                    baseFontSize = 21;
                    break;
                case LabelLayout.LabelFotoOverlay:
                    lbl.TextColor = Color.White;
                    baseFontSize = 21;
                    break;
				case LabelLayout.LabelDetailHeaderBlock:
					fontType = TextLabel.FontStyle.OpenSansBold;
					lbl.LineBreakMode = LineBreakMode.WordWrap;
					baseFontSize = 21;
					break;
				case LabelLayout.LabelDetailHeaderTitle:
					fontType = TextLabel.FontStyle.CamptonBold;
					lbl.LineBreakMode = LineBreakMode.WordWrap;
					baseFontSize = 34;
					break;
				case LabelLayout.LabelDetailHeaderSubTitle:
					fontType = TextLabel.FontStyle.CamptonLight;
                    lbl.HorizontalTextAlignment = TextAlignment.Start;
                    lbl.LineBreakMode = LineBreakMode.NoWrap;
					baseFontSize = 21;

					break;
				// The three start-screen headings share base 48, which is 81 at width 1080 with
				// factor 1. The kiosk name uses OpenSansBold instead of CamptonBold.
				case LabelLayout.LabelFavoriteView:
					fontType = TextLabel.FontStyle.CamptonBold;
					lbl.HorizontalTextAlignment = TextAlignment.Center;
					lbl.TextColor = Color.White;
					baseFontSize = 48;
					break;
				case LabelLayout.LabelGemeindeStart:
					fontType = TextLabel.FontStyle.CamptonBold;
					lbl.TextColor = Color.White;
					lbl.HorizontalTextAlignment = TextAlignment.Center;
					baseFontSize = 48;
					break;
				
				case LabelLayout.LabelKioskGemeindeName:
					fontType = TextLabel.FontStyle.OpenSansBold;
					lbl.TextColor = Color.White;
					lbl.HorizontalTextAlignment = TextAlignment.Center;
					baseFontSize = 48;
					break;
                case LabelLayout.LabelGemeindeStartEntdecken:
                    fontType = TextLabel.FontStyle.CamptonBold;
                    lbl.TextColor = Color.White;
                    lbl.HorizontalTextAlignment = TextAlignment.Center;
                    baseFontSize = 28;
                    break;
                case LabelLayout.LabelGemeindeStartTopUsed:
                    fontType = TextLabel.FontStyle.OpenSansBold;
                    lbl.HorizontalOptions = LayoutOptions.FillAndExpand;
                    lbl.VerticalOptions = LayoutOptions.CenterAndExpand;
                    lbl.HorizontalTextAlignment = TextAlignment.Center;
                    lbl.TextColor = Color.Black;
                    baseFontSize = 26;
                    break;
                case LabelLayout.LabelRatingHeader:
                    fontType = TextLabel.FontStyle.OpenSansBold;
                    lbl.HorizontalOptions = LayoutOptions.Center;
                    lbl.HorizontalTextAlignment = TextAlignment.Center;
                    lbl.VerticalOptions = LayoutOptions.CenterAndExpand;
                    lbl.HorizontalTextAlignment = TextAlignment.Center;
                    lbl.TextColor = Color.Black;
                    baseFontSize = 28;
                    break;
                case LabelLayout.LabelRatingText:
                    fontType = TextLabel.FontStyle.OpenSansBold;
                    lbl.HorizontalOptions = LayoutOptions.Center;
                    lbl.HorizontalTextAlignment = TextAlignment.Center;
                    lbl.VerticalOptions = LayoutOptions.CenterAndExpand;
                    lbl.HorizontalTextAlignment = TextAlignment.Center;
                    lbl.TextColor = Color.Black;
                    baseFontSize = 24;
                    break;
                case LabelLayout.LabelRatingSolidStar:
                    fontType = TextLabel.FontStyle.FontAwesomeSolid;
                    baseFontSize = 40;
                    break;

				// List-related modes range from base 18 for sub items to base 40 for ranking
				// items, always before width scaling.
				case LabelLayout.LabelTopNews:
					fontType = TextLabel.FontStyle.CamptonBold;
					lbl.TextColor = Color.Black;
					baseFontSize = 24;
					break;
				case LabelLayout.LabelInstanceHeader:
					fontType = TextLabel.FontStyle.CamptonLight;
					baseFontSize = 34;
					break;
				case LabelLayout.LabelListHeader:
					fontType = TextLabel.FontStyle.CamptonLight;
					lbl.VerticalOptions = LayoutOptions.CenterAndExpand;
					baseFontSize = 34;
					break;
				case LabelLayout.LabelListItem:
					fontType = TextLabel.FontStyle.CamptonLight;
					lbl.LineBreakMode = LineBreakMode.NoWrap;
					lbl.TextColor = Color.Black;
					baseFontSize = 24;
					break;
				case LabelLayout.LabelListSubItem:
					lbl.LineBreakMode = LineBreakMode.NoWrap;
					baseFontSize = 18;
					break;
				case LabelLayout.LabelListSubItemItalic:
					lbl.LineBreakMode = LineBreakMode.NoWrap;
					fontType = TextLabel.FontStyle.OpenSansItalic;
					baseFontSize = 18;
					break;
				case LabelLayout.LabelMenuGroup:
					fontType = TextLabel.FontStyle.CamptonLight;
					baseFontSize = 21;
					break;
				case LabelLayout.LabelMenuItem:
					fontType = TextLabel.FontStyle.CamptonLight;
					baseFontSize = 21;
					lbl.HorizontalOptions = LayoutOptions.Center;
					lbl.HorizontalTextAlignment = TextAlignment.Center;

					break;
				case LabelLayout.LabelDetailViewTextBold:
					baseFontSize = 21;
					fontType = TextLabel.FontStyle.OpenSansBold;
					break;
				case LabelLayout.LabelFormInputLabel:
					baseFontSize = 21;
					break;
				case LabelLayout.LabelDropDownItem:
					baseFontSize = 30;
					break;
				case LabelLayout.LabelListDateItem:
					fontType = TextLabel.FontStyle.OpenSansBold;

					lbl.LineBreakMode = LineBreakMode.NoWrap;
					lbl.TextColor = Color.Black;
					baseFontSize = 30;
					break;
                case LabelLayout.LabelListRankingItem:
                    fontType = TextLabel.FontStyle.OpenSansBold;

                    lbl.LineBreakMode = LineBreakMode.NoWrap;
                    lbl.TextColor = Color.Black;
                    baseFontSize = 40;
                    break;
			}

			// The final size is (container width / 640) × base × fontSkaleFaktor. Width 1080, base
			// 21 and factor 1.2 give 1.6875 × 21 × 1.2 = 42.525. With the width still at its
			// default of 1.0, base 21 gives about 0.033, so the container width must be set first.
			lbl.CustomFontSize = (getFontScaling() * baseFontSize) * _fontSkaleFaktor;
			lbl.CustomFont = fontType;
            return lbl;
        }

        /// <summary>
        /// A linear scale with 640 as the reference width: 640 gives 1.0, 320 gives 0.5 and 1080
        /// gives 1.6875. There is no clamp, so a width of 0 makes every scaled text size 0.
        /// </summary>
        private static double getFontScaling()
        {
            return appContainerWidth / 640.0;
        }

        /// <summary>
        /// Matches the size getLayoutLabel gives base-21 modes such as LabelDetailViewText,
        /// including the font factor; at width 1080 and factor 1 it is 35.4375.
        /// </summary>
        public static double getWebRendererFontsize { get{  return 21 * getFontScaling() * _fontSkaleFaktor; } }

        /// <summary>
        /// Returns a height for the slot. Most are fractions of container height, such as
        /// DetailImage at 28%, which is 537.6 at height 1920. ListImage and ListSearchBarHeight are
        /// fixed, and MenuImage and DropDownItem derive from width.
        /// </summary>
        public static double getLayoutHeight(LayoutHeight mode)
        {
            switch (mode)
            {
                case LayoutHeight.DetailImage:
                    return appContainerHeight * 0.28;
                case LayoutHeight.ActionRow:
                    return appContainerHeight * 0.113;
                case LayoutHeight.DetailHeader:
                    return appContainerHeight * 0.052;
                case LayoutHeight.DetailSpacingTop:
                    return appContainerHeight * 0.0167;
                case LayoutHeight.DetailSpacingBot:
                    return appContainerHeight * 0.0167;
				case LayoutHeight.ListItem:
					return appContainerHeight * 0.11;
                case LayoutHeight.MenuGroupTop:
                    return appContainerHeight * 0.037;
                case LayoutHeight.MenuGroupBot:
                    return appContainerHeight * 0.037;
                case LayoutHeight.ListSpacingTop:
                    return appContainerHeight * 0.026;
                case LayoutHeight.SearchStack:
                    // Both first arguments to DeviceExtensions.OnPlatform are 7.9% of container
                    // height (151.68 at 1920), so only the third argument, a fixed 90, differs.
                    return DeviceExtensions.OnPlatform(appContainerHeight * 0.079, appContainerHeight * 0.079, 90.0);
                case LayoutHeight.TopBottomBar:
                    return appContainerHeight * 0.078;
                case LayoutHeight.ImageHighLight:
                    return appContainerHeight * 0.22;
                case LayoutHeight.TitleHighLight:
                    return appContainerHeight * 0.062;
                // The ratio multiplies by width/height and the result then divides width by it, so
                // width cancels out. The height is container height / 3.250793650793651, e.g. 1920
                // gives 590.625.
                case LayoutHeight.ImageThird:
                    {
                        // When either dimension is 0 or less, the fixed 200 below is returned,
                        // which also keeps the division away from a zero height.
                        if (appContainerWidth > 0.0 && appContainerHeight > 0.0)
                        {
                            const double similarDisplayFormat = 3.250793650793651;
                            var widthToHeightRatio = (appContainerHeight > 0.0) ? similarDisplayFormat * (appContainerWidth / appContainerHeight) : 1.82;
                            return appContainerWidth / widthToHeightRatio;
                        }
                        return 200;
                    }
                // One fifth of width capped at 200, not truncated: width 700 gives 140 and width
                // 1080 gives 200. getLayoutWidth(MenuImage) returns this same value, so the slot
                // is square.
                case LayoutHeight.MenuImage:
                    return Math.Min(appContainerWidth / 5.0, 200.0);
				case LayoutHeight.ListImage:
					return 70;
                case LayoutHeight.ListSearchBarHeight:
                    return 90;
                case LayoutHeight.DropDownItem:
                    // 50 × (width / 640), so 84.375 at width 1080. fontSkaleFaktor is not applied
                    // here, although getLayoutLabel applies it to LabelDropDownItem text.
                    return 50 * getFontScaling();
                case LayoutHeight.HotButton:
                    // A bare fraction rather than a size in units; unlike the other slots, it is
                    // not multiplied by the container height.
                    return 0.97;
            }
            // Every LayoutHeight member has a case above, so this plain Exception is reached only
            // by an integer cast to LayoutHeight outside the declared members.
            throw new Exception("--not implemented--");
        }

        /// <summary>
        /// Returns a width for the slot. Margins are 5% of container width on each side, 54 at
        /// width 1080, and ActionCol is 30%, 324 at 1080. The list, switch and grid icon columns
        /// are fixed and do not scale.
        /// </summary>
        public static double getLayoutWidth(LayoutWidth mode)
        {
            switch (mode)
            {
                case LayoutWidth.ContentSpacingLeft:
                    return appContainerWidth * 0.05;
                case LayoutWidth.ContentSpacingRight:
                    return appContainerWidth * 0.05;
                case LayoutWidth.ActionCol:
                    return appContainerWidth * 0.3;
				case LayoutWidth.ListImage:
					return appContainerWidth * 0.172;
                case LayoutWidth.ListIcon:
                    return 50;
                case LayoutWidth.SubListImage:
                    return 85;
                case LayoutWidth.ListSwitch:
                    return 60;
                case LayoutWidth.ExtLogo:
                    // 35% of width capped at 400: width 1080 gives 378 and width 1440 gives 504,
                    // capped to 400. setLayoutImage sizes the logo itself at 25% capped at 300, so
                    // it is narrower than this slot.
                    return Math.Min(appContainerWidth * 0.35, 400.0);
                case LayoutWidth.ListWidthIcons:
                    return 35;
                case LayoutWidth.MenuImage:
                    return getLayoutHeight(LayoutHeight.MenuImage);
                case LayoutWidth.ActionGridIconCol:
                    return 40;
                case LayoutWidth.BotTopButtonContainer:
                    // 14% of container width, 151.2 at width 1080.
                    return appContainerWidth * 0.14;
                case LayoutWidth.HotButton:
                    // Like LayoutHeight.HotButton, this is a bare fraction that is not multiplied
                    // by the container width.
                    return 0.95;
            }
            // All LayoutWidth members are handled above, so this is reached only by a value cast
            // outside the enum.
            throw new Exception("--not implemented--");
        }

        /// <summary>
        /// Returns a new 1-unit-high, vertically centered BoxView. Its width is left to the parent
        /// layout, and its black color is fixed rather than taken from the palette.
        /// </summary>
        public static BoxView getLayoutLine()
        {
            var line = new BoxView();
            line.HeightRequest = 1;
            line.VerticalOptions = LayoutOptions.Center;
            line.BackgroundColor = Color.Black;
            return line;
        }

        /// <summary>
        /// Like getLayoutLabel, it styles the given or a new label and returns it. Each case sets
        /// CustomFontSize directly from container height, container width or a fixed number,
        /// without getFontScaling or fontSkaleFaktor, so the font factor never enlarges icons. A
        /// value outside the enum would keep the label's previous size and get OpenSansRegular.
        /// </summary>
        public static FontAwesomeIconTextLabel getFontAwesomeIconsLabel(IconTextLabelLayout mode, FontAwesomeIconTextLabel lbl = null)
        {
            var fontType = TextLabel.FontStyle.OpenSansRegular;

            if (lbl == null)
                lbl = new FontAwesomeIconTextLabel();

            // Only TextColor is reset before the switch. Each case sets its own size and color,
            // and other label properties are left as they were.
            lbl.TextColor = Color.Black;
            
            switch (mode)
            {
				case IconTextLabelLayout.IconTextLabelFontAwesomeRegularBottomBar:
					case IconTextLabelLayout.IconTextLabelFontAwesomeSolidBottomBar:
					// Regular and Solid share this case. The glyph size is 5% of container height,
					// 96 at height 1920, the same as the top and bottom bar images.
					fontType = (mode == IconTextLabelLayout.IconTextLabelFontAwesomeRegularBottomBar) ? TextLabel.FontStyle.FontAwesomeRegular : TextLabel.FontStyle.FontAwesomeSolid;
                    lbl.CustomFontSize = LayoutSettings.appContainerHeight * 0.05;
                    lbl.TextColor = getLayoutColor(LayoutColor.IconColorBotBar);
                    break;
                case IconTextLabelLayout.IconTextLabelFontAwesomeLightSettings:
                    fontType = TextLabel.FontStyle.FontAwesomeLight;
                    // 12.5% of container width, the same fraction as a list image: 135 at width
                    // 1080.
                    lbl.CustomFontSize = LayoutSettings.appContainerWidth * 0.125;
                    lbl.TextColor = getLayoutColor(LayoutColor.IconColor);
                    break;

                case IconTextLabelLayout.IconTextLabelFontAwesomeLightSettingIcon:
                    fontType = TextLabel.FontStyle.FontAwesomeLight;
                    lbl.CustomFontSize = LayoutSettings.appContainerWidth * 0.05;
                    lbl.TextColor = Color.Black;
                    break;
                case IconTextLabelLayout.IconTextLabelFontAwesomeLightSettingIconAktiv:
                    fontType = TextLabel.FontStyle.FontAwesomeLight;
                    lbl.CustomFontSize = LayoutSettings.appContainerWidth * 0.05;
                    lbl.TextColor = getLayoutColor(LayoutColor.IconColor);
                    break;
                case IconTextLabelLayout.IconTextLabelFontAwesomeRegularBackButton:
                    fontType = TextLabel.FontStyle.FontAwesomeRegular;
                    lbl.CustomFontSize = LayoutSettings.appContainerWidth * 0.05;
                    lbl.TextColor = Color.Black;
                    break;
                // The three action modes share 2.3% of container height, 44.16 at height 1920,
                // tinted with IconColor, and differ only in glyph style.
                case IconTextLabelLayout.IconTextLabelFontAwesomeSolidAction:
                    fontType = TextLabel.FontStyle.FontAwesomeSolid;
                    lbl.CustomFontSize = LayoutSettings.appContainerHeight * 0.023;
                    lbl.TextColor = getLayoutColor(LayoutColor.IconColor);
                    break;
				case IconTextLabelLayout.IconTextLabelFontAwesomeRegularAction:
					fontType = TextLabel.FontStyle.FontAwesomeRegular;
					lbl.CustomFontSize = LayoutSettings.appContainerHeight * 0.023;
                    lbl.TextColor = getLayoutColor(LayoutColor.IconColor);
					break;
                case IconTextLabelLayout.IconTextLabelFontAwesomeLightAction:
                    fontType = TextLabel.FontStyle.FontAwesomeLight;
                    lbl.CustomFontSize = LayoutSettings.appContainerHeight * 0.023;
                    lbl.TextColor = getLayoutColor(LayoutColor.IconColor);
                    break;
                case IconTextLabelLayout.IconTextLabelFontAwesomeRegularBigAction:
                case IconTextLabelLayout.IconTextLabelFontAwesomeSolidBigAction:
                case IconTextLabelLayout.IconTextLabelFontAwesomeLightBigAction:

                    // Solid is tested first, then Regular, and any remaining member, the Light one
                    // here, gets FontAwesomeLight. The list, grid, large list and map triples
                    // below use the same pattern.
                    fontType = (mode == IconTextLabelLayout.IconTextLabelFontAwesomeSolidBigAction) ? TextLabel.FontStyle.FontAwesomeSolid :
                                        ((mode == IconTextLabelLayout.IconTextLabelFontAwesomeRegularBigAction) ?
                                         TextLabel.FontStyle.FontAwesomeRegular :
                                         TextLabel.FontStyle.FontAwesomeLight);
                    
                    // 5% of container height (96 at 1920) in white, unlike the other action icons,
                    // which take IconColor.
                    lbl.CustomFontSize = LayoutSettings.appContainerHeight * 0.05;
                    lbl.TextColor = Color.White;
                    break;
                case IconTextLabelLayout.IconTextLabelFontAwesomeRegularListIcon:
                case IconTextLabelLayout.IconTextLabelFontAwesomeSolidListIcon:
                case IconTextLabelLayout.IconTextLabelFontAwesomeLightListIcon:

                    fontType = (mode == IconTextLabelLayout.IconTextLabelFontAwesomeSolidListIcon) ? TextLabel.FontStyle.FontAwesomeSolid :
                                        ((mode == IconTextLabelLayout.IconTextLabelFontAwesomeRegularListIcon) ?
                                         TextLabel.FontStyle.FontAwesomeRegular :
                                         TextLabel.FontStyle.FontAwesomeLight);
                    
                    // 2.9% of container height, the same factor setLayoutImage uses for ListIcon
                    // images: about 55.68 at height 1920.
                    lbl.CustomFontSize = LayoutSettings.appContainerHeight * 0.029;
                    lbl.TextColor = getLayoutColor(LayoutColor.IconColor);
                    break;
                
                case IconTextLabelLayout.IconTextLabelFontAwesomeRegularActionGridIcon:
                case IconTextLabelLayout.IconTextLabelFontAwesomeSolidActionGridIcon:
                case IconTextLabelLayout.IconTextLabelFontAwesomeLightActionGridIcon:

                    fontType = (mode == IconTextLabelLayout.IconTextLabelFontAwesomeSolidActionGridIcon) ? TextLabel.FontStyle.FontAwesomeSolid :
                                        ((mode == IconTextLabelLayout.IconTextLabelFontAwesomeRegularActionGridIcon) ?
                                         TextLabel.FontStyle.FontAwesomeRegular :
                                         TextLabel.FontStyle.FontAwesomeLight);
                    
                    // 2.6% of container height, 49.92 at height 1920.
                    lbl.CustomFontSize = LayoutSettings.appContainerHeight * 0.026;
                    lbl.TextColor = getLayoutColor(LayoutColor.IconColor);
                    break;

                case IconTextLabelLayout.IconTextLabelFontAwesomeRegularListIconLarge:
                case IconTextLabelLayout.IconTextLabelFontAwesomeSolidListIconLarge:
                case IconTextLabelLayout.IconTextLabelFontAwesomeLightListIconLarge:

                    fontType = (mode == IconTextLabelLayout.IconTextLabelFontAwesomeSolidListIconLarge) ? TextLabel.FontStyle.FontAwesomeSolid :
                        ((mode == IconTextLabelLayout.IconTextLabelFontAwesomeRegularListIconLarge) ?
                            TextLabel.FontStyle.FontAwesomeRegular :
                            TextLabel.FontStyle.FontAwesomeLight);
                    
                    // A fixed 35 at any screen size, equal to the fixed
                    // getLayoutWidth(ListWidthIcons) column.
                    lbl.CustomFontSize = 35;
                    lbl.TextColor = getLayoutColor(LayoutColor.IconColor);
                    break;

                case IconTextLabelLayout.IconTextLabelFontAwesomeLightActionClose:
                    fontType = TextLabel.FontStyle.FontAwesomeLight;
                    // A fixed 44 in white, independent of container size and palette.
                    lbl.CustomFontSize = 44;
                    lbl.TextColor = Color.White;
                    break;

					case IconTextLabelLayout.IconTextLabelFontAwesomeRegularActionRight:
					fontType = TextLabel.FontStyle.FontAwesomeRegular;
					// The DetailHeader height minus 10: at height 1920 that is 99.84 − 10 = 89.84.
					// Below about 192.3 units of container height, the result is zero or negative.
					lbl.CustomFontSize = getLayoutHeight(LayoutHeight.DetailHeader) - 10.0;
                    lbl.TextColor = Color.White;
                    break;
                    
                case IconTextLabelLayout.IconTextLabelFontAwesomeRegularMapIconStatic:
                case IconTextLabelLayout.IconTextLabelFontAwesomeSolidMapIconStatic:
                case IconTextLabelLayout.IconTextLabelFontAwesomeLightMapIconStatic:

                    fontType = (mode == IconTextLabelLayout.IconTextLabelFontAwesomeSolidMapIconStatic) ? TextLabel.FontStyle.FontAwesomeSolid :
                        ((mode == IconTextLabelLayout.IconTextLabelFontAwesomeRegularMapIconStatic) ?
                            TextLabel.FontStyle.FontAwesomeRegular :
                            TextLabel.FontStyle.FontAwesomeLight);

                    // 3% of container height in white, 57.6 at height 1920.
                    lbl.CustomFontSize = LayoutSettings.appContainerHeight * 0.03;
                    lbl.TextColor = Color.White;
                    break;

            }

			// The font is applied after the switch for every mode, while size and color were
			// already set inside each case.
			lbl.CustomFont = fontType;
            return lbl;
        }
    }
}
