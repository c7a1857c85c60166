/*
 * Converts WPF bitmaps to and from data-URI strings of the form
 * "data:image/<format>;base64,<payload>". The two public encoders, one for BitmapImage and one for
 * CroppedBitmap, build the prefix themselves and hand the pixels to a private helper. That helper
 * picks a WPF encoder by format name, saves one frame into a memory stream and returns the bytes.
 * The decoder goes the other way: it drops the prefix and decodes the payload into a new
 * BitmapImage at a given pixel width.
 */
using System;
using System.Linq;

using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace HolodeckClient.Utils
{
    class Base64
    {
        /// <summary>
        /// Forwards to the two-argument overload with "png", so the result starts with
        /// "data:image/png;base64,".
        /// </summary>
        public static string BitmapToBase64(BitmapImage _image)
        {
            return BitmapToBase64(_image, "png");
        }

        /// <summary>
        /// The format goes into the prefix lower-cased and selects the encoder upper-cased, so
        /// "Png" and "PNG" give the same string; a null image yields null rather than an empty URI.
        /// </summary>
        public static string BitmapToBase64(BitmapImage _image, string _format)
        {
            if (_image == null)
                return null;

            return "data:image/" + _format.ToLower() + ";base64," + Convert.ToBase64String(Encode(_image, _format));
        }

        public static BitmapImage BitmapFromBase64(string _content, int width)
        {
            if (String.IsNullOrEmpty(_content))
                return null;

            // Everything up to and including the first comma is dropped, so
            // "data:image/png;base64,AAAA" leaves "AAAA"; with no comma IndexOf gives -1, the
            // substring starts at 0 and the whole string is decoded as Base64.
            _content = _content.Substring(_content.IndexOf(',') + 1);

            BitmapImage image = new BitmapImage();

            image.BeginInit();
            image.CacheOption = BitmapCacheOption.None;
            // Any colour profile embedded in the image is ignored while decoding.
            image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            // WPF scales the decoded image to this width and keeps the aspect ratio because no
            // height is set; 0 keeps the natural width.
            image.DecodePixelWidth = width;
            image.StreamSource = new MemoryStream(Convert.FromBase64String(_content));
            image.EndInit();

            return image;
        }

        private static byte[] Encode(BitmapImage _image, string _format)
        {
            byte[] data = null;
            BitmapEncoder encoder = null;

            // Only "PNG", "GIF", "BMP" and "JPG", in any letter case, get an encoder; any other
            // name, "JPEG" included, leaves encoder null, and the method then returns null.
            switch (_format.ToUpper())
            {
                case "PNG":
                    encoder = new PngBitmapEncoder();
                    break;

                case "GIF":
                    encoder = new GifBitmapEncoder();
                    break;

                case "BMP":
                    encoder = new BmpBitmapEncoder();
                    break;

                case "JPG":
                    encoder = new JpegBitmapEncoder();
                    break;
            }

            if (encoder != null)
            {
                // Exactly one frame is encoded, so a GIF made here is a single still image.
                encoder.Frames.Add(BitmapFrame.Create(_image));

                using (MemoryStream ms = new MemoryStream())
                {
                    encoder.Save(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    data = ms.ToArray();
                }
            }

            return data;
        }

        public static string CroppedToBase64(CroppedBitmap _image, string _format)
        {
            if (_image == null)
                return null;

            return "data:image/" + _format.ToLower() + ";base64," + Convert.ToBase64String(EncodeCropped(_image, _format));
        }

        private static byte[] EncodeCropped(CroppedBitmap _image, string _format)
        {
            byte[] data = null;
            BitmapEncoder encoder = null;

            // Accepts the same four names as Encode; the one difference is that the PNG encoder
            // here is set to non-interlaced.
            switch (_format.ToUpper())
            {
                case "PNG":
                    encoder = new PngBitmapEncoder { Interlace = PngInterlaceOption.Off };
                    break;

                case "GIF":
                    encoder = new GifBitmapEncoder();
                    break;

                case "BMP":
                    encoder = new BmpBitmapEncoder();
                    break;

                case "JPG":
                    encoder = new JpegBitmapEncoder();
                    break;
            }

            if (encoder != null)
            {
                encoder.Frames.Add(BitmapFrame.Create(_image));

                using (MemoryStream ms = new MemoryStream())
                {
                    encoder.Save(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    data = ms.ToArray();
                }
            }

            return data;
        }
    }
}
