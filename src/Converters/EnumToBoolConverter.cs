using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IRwin.Converters
{
    /// <summary>
    /// True (or Visible) when the bound enum value has the name given as parameter; checking a
    /// control writes that member back, unchecking writes nothing.
    /// </summary>
    internal sealed class EnumToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool equal = value != null && value.ToString() == parameter as string;
            if (targetType == typeof(Visibility)) return equal ? Visibility.Visible : Visibility.Collapsed;
            return equal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isChecked && isChecked ? Enum.Parse(targetType, (string)parameter) : Binding.DoNothing;
        }
    }
}
