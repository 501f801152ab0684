using System;
using System.Globalization;
using System.Windows.Data;

namespace Zalretec.KMM.UI.WPF.Converters
{
    /// <summary>
    /// True if the value equals the converter parameter (e.g. to check the radio button of the current setting).
    /// </summary>
    public class EqualityToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value is always false, even with a null parameter; boxed values only match
            // with equal types, so an enum value never equals a string parameter.
            return value != null && value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
