using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalraTo.Converter
{
    /// <summary>
    /// Shortens a label's text to fit a gallery tile: longer text is cut and ends in "...".
    /// </summary>
    public class LabelMaxLengthConverter : IValueConverter
    {
        private const int MaxLength = 40;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (text == null || text.Length <= MaxLength)
            {
                return text;
            }
            return text.Substring(0, MaxLength - 3) + "...";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
