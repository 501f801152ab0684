using System.Windows;
using System.Windows.Data;
using System;
using System.Globalization;
using System.Collections.Generic;

namespace Zalretec.KMM.UI.WPF.Converters
{
    /// <summary>
    /// Converts a boolean value to one of two values 
    /// that are passed to the constructor.
    /// </summary>
    public class BooleanConverter<T> : IValueConverter
    {
        /// <summary>
        /// Neither value is checked; for a reference type T, null is accepted for either.
        /// </summary>
        public BooleanConverter(T trueValue, T falseValue)
        {
            True = trueValue;
            False = falseValue;
        }

        public T True { get; private set; }
        public T False { get; private set; }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-bool value, null included, maps to False.
            return value is bool && ((bool)value) ? True : False;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a value equal to True gives true. Any other value, including one of another
            // type, gives false, so Visibility.Hidden converts back to false.
            return value is T && EqualityComparer<T>.Default.Equals((T)value, True);
        }
    }

    /// <summary>
    /// Converts true to Visible and false to Collapsed.
    /// </summary>
    public sealed class BooleanToVisibilityConverter : BooleanConverter<Visibility>
    {
        public BooleanToVisibilityConverter()
            : base(Visibility.Visible, Visibility.Collapsed)
        { }
    }

    /// <summary>
    /// Converts true to Collapsed and false to Visible.
    /// </summary>
    public sealed class InvertedBooleanToVisibilityConverter : BooleanConverter<Visibility>
    {
        public InvertedBooleanToVisibilityConverter()
            : base(Visibility.Collapsed, Visibility.Visible)
        { }
    }
}
