/*
 * Turns a WPF multi-binding's values into their logical AND, or into DependencyProperty.UnsetValue
 * when any value is not a bool; an empty set of values yields true. ConvertBack returns null.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace IRwin.Converters
{
    internal sealed class BoolAndConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.All(value => value is bool) ? values.All(value => (bool)value) : DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
