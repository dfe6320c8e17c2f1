// Stand-in for the ZXing.Net.Mobile.Forms package (and its ZXing.Mobile namespace), which no registry
// serves here: only the members the app calls. The barcode is really encoded with ZXing.Net and shown
// as a black-and-white BMP.
using System.IO;
using Xamarin.Forms;
using ZXing;
using ZXing.Common;

namespace ZXing.Mobile
{
    // Six files import ZXing.Mobile without using anything from it; a namespace exists only
    // when it holds a type.
    internal static class NamespacePlaceholder
    {
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingBarcodeImageView : Image
    {
        BarcodeFormat barcodeFormat;
        EncodingOptions barcodeOptions;
        string barcodeValue;

        public BarcodeFormat BarcodeFormat
        {
            get { return barcodeFormat; }
            set { barcodeFormat = value; Encode(); }
        }

        public EncodingOptions BarcodeOptions
        {
            get { return barcodeOptions; }
            set { barcodeOptions = value; Encode(); }
        }

        public string BarcodeValue
        {
            get { return barcodeValue; }
            set { barcodeValue = value; Encode(); }
        }

        // Draws the code once value and format are known; without options ZXing picks the
        // smallest size the format allows.
        void Encode()
        {
            if (string.IsNullOrEmpty(barcodeValue) || barcodeFormat == 0)
            {
                Source = null;
                return;
            }
            EncodingOptions options = barcodeOptions ?? new EncodingOptions();
            BitMatrix matrix = new MultiFormatWriter().encode(barcodeValue, barcodeFormat, options.Width, options.Height, options.Hints);
            byte[] bmp = ToBmp(matrix);
            Source = ImageSource.FromStream(() => new MemoryStream(bmp));
        }

        // A 24-bit BMP: 54 header bytes, then rows from the bottom up, each padded to 4 bytes.
        static byte[] ToBmp(BitMatrix matrix)
        {
            int width = matrix.Width, height = matrix.Height;
            int rowSize = (width * 3 + 3) & ~3;
            int size = 54 + rowSize * height;
            byte[] bmp = new byte[size];
            bmp[0] = (byte)'B';
            bmp[1] = (byte)'M';
            WriteInt(bmp, 2, size);
            WriteInt(bmp, 10, 54);
            WriteInt(bmp, 14, 40);
            WriteInt(bmp, 18, width);
            WriteInt(bmp, 22, height);
            bmp[26] = 1;
            bmp[28] = 24;
            WriteInt(bmp, 34, rowSize * height);
            for (int y = 0; y < height; y++)
            {
                int row = 54 + (height - 1 - y) * rowSize;
                for (int x = 0; x < width; x++)
                {
                    byte shade = matrix[x, y] ? (byte)0 : (byte)255;
                    bmp[row + x * 3] = bmp[row + x * 3 + 1] = bmp[row + x * 3 + 2] = shade;
                }
            }
            return bmp;
        }

        static void WriteInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)value;
            buffer[offset + 1] = (byte)(value >> 8);
            buffer[offset + 2] = (byte)(value >> 16);
            buffer[offset + 3] = (byte)(value >> 24);
        }
    }
}
