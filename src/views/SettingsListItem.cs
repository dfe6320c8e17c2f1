/*
 * Holds the display data for one settings list entry: a title, an icon glyph, an image, a font
 * style and a fixed colour. It fills the itemBase contract, so a list built on that base takes its
 * title from Title and its image from the icon glyph. It reports no subtitle and does not load
 * from JSON.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json;
using gem2go.data;
using ZXing.Net.Mobile.Forms;
using gem2go.data.json;


namespace Gem2Go.views
{
    class SettingsListItem : gem2go.data.sql.itemBase
    {
        private string _name;
        private string _FontAweSomeImage;
        private string _image;
        /// <summary>
        /// Defaults to FontAwesomeLight, so an item that never sets CustomFont draws its glyph in
        /// that style.
        /// </summary>
        private TextLabel.FontStyle _CustomFont = TextLabel.FontStyle.FontAwesomeLight;


        public static BindableProperty ColorProperty =
            BindableProperty.Create("Farbe", typeof(string), typeof(SettingsListItem), "", BindingMode.TwoWay);

        public SettingsListItem()
        {
        }

        public string Title
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public string FontAweSomeImage
        {
            get
            {
                return _FontAweSomeImage;
            }
            set
            {
                _FontAweSomeImage = value;
            }
        }

        public TextLabel.FontStyle CustomFont
        {
            get
            {
                return _CustomFont;
            }
            set
            {
                _CustomFont = value;
            }
        }

        public string Image
        {
            get
            {
                return _image;
            }
            set
            {
                _image = value;
            }
        }

        /// <summary>
        /// Has no setter and returns red on every read, so every item shows the same colour.
        /// </summary>
        public Color Farbe
        {
            get
            {
                return Color.Red;
            }
        }

        public EventArgs ea { get; set; }

        protected override string getTitle()
        {
            return _name;
        }

        protected override string getSubTitle()
        {
            return null;
        }

        /// <summary>
        /// The base class image is the FontAweSomeImage glyph, not the Image property.
        /// </summary>
        protected override string getImage()
        {
            return _FontAweSomeImage;
        }

        /// <summary>
        /// Returns false without reading source, so these items get their values only through their
        /// property setters.
        /// </summary>
        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            return false;
        }

    }
}
