/*
 * Shows an element only when the bound LogLevel equals the converter parameter, which may be a
 * LogLevel or a string parsed with Enum.TryParse; a null or unparsable parameter collapses it.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using Zalretec.KM.Framework.Enumerations;

namespace Zalretec.KMM.UI.WPF.Converters
{
    public class LogLevelToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is LogLevel)
            {
                LogLevel currentLogLevel = (LogLevel) value;

                LogLevel candidate;

                if (parameter is LogLevel)
                {
                    candidate = (LogLevel)parameter;
                }
                else
                {
                    var strParam = parameter as string;

                    // TryParse is case-sensitive here and also accepts numeric text such as "2".
                    if (strParam == null || !Enum.TryParse(strParam, out candidate))
                    {
                        return Visibility.Collapsed;
                    }
                }

                return currentLogLevel == candidate ? Visibility.Visible : Visibility.Collapsed;
            }

            // A bound value that is not a LogLevel is passed back unchanged rather than mapped to
            // a Visibility.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
