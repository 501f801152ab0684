/*
 * Maps a bound AppMode to a Visibility by its enum order relative to an AppMode converter
 * parameter: at or above the parameter gives Visible, below gives Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

using Zalretec.KMM.UI.WPF.Models.Enumerations;

namespace Zalretec.KMM.UI.WPF.Converters
{
    public class AppModeToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is AppMode)
            {
                AppMode currentAppMode = (AppMode) value;

                if (parameter is AppMode)
                {
                    AppMode candidate = (AppMode) parameter;

                    return currentAppMode >= candidate ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            // If value or parameter isn't an AppMode, including a string parameter, the input
            // value is returned unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
