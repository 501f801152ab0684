/*
 * Upper-cases bound strings for display using the current thread's culture rather than the culture
 * argument; non-string values, null included, pass through unchanged, and converting back is not
 * supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Zalretec.KMM.UI.WPF.Converters
{
    /// <summary>
    /// Converts a string to upper case
    /// </summary>
    public class StringToUpperConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            String v = value as String;

            if (v != null)
                return v.ToUpper();

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
