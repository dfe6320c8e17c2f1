using System;
using System.Globalization;
using Xamarin.Forms;

namespace Gem2Go
{
    /// <summary>
    /// Turns an image address into the address of the same image scaled by the server, for
    /// bindings on CachedImage.CacheUrlSource (PreferedWidth x PreferedHeight, cropped to fill),
    /// and for direct calls with getResizedImageUrl.
    /// </summary>
    public class ImageSourceValueConverter : IValueConverter
    {
        public int PreferedWidth { get; set; }
        public int PreferedHeight { get; set; }

        /// <summary>
        /// The address of the image scaled to width x height, cropped to fill it or scaled to fit;
        /// the same form as itemBase.getResizedImageUrl. An empty address stays as it is.
        /// </summary>
        public string getResizedImageUrl(string url, int width, int height, bool crop = false)
        {
            if (string.IsNullOrEmpty(url))
                return url;
            return url + (url.Contains("?") ? "&" : "?") + "width=" + width + "&height=" + height + "&crop=" + crop.ToString().ToLower();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return getResizedImageUrl(value as string, PreferedWidth, PreferedHeight, true);
        }

        /// <summary>
        /// The image address is only read from the item; a two-way binding gives back the value
        /// as it is.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
