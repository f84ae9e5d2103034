/*
 * Flips a boolean for one-way WPF bindings; converting back is refused.
 */
using System;
using System.Globalization;
using System.Windows.Data;

// ReSharper disable once CheckNamespace

namespace De.Selveria.ZRobocopy.Gui.Converters
{
    /// <summary>
    /// Converter to inverse boolean
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class ConvInverseBool : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a bool target is accepted; any other target type throws before the value is
            // read.
            if (targetType != typeof(bool))
                throw new InvalidOperationException("The target must be a boolean");
            // A null or non-bool value makes this cast throw.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
