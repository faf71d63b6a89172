using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalraTo.Converter
{
    /// <summary>
    /// Hands the media source to the media element as it is.
    /// </summary>
    public class VideoSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
