using HolodeckClient.Utils;
using System;
using System.Globalization;
using System.Windows.Data;

namespace HolodeckClient.UserLogin.Views
{
    /// <summary>
    /// Shows a PNG data URI (as held by the view models) in an Image.
    /// </summary>
    public class Base64ImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Base64.BitmapFromBase64(value as string, 128);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
