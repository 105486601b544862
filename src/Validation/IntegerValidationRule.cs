/*
 * Validates that a bound value is an int or text that parses as one, and supplies the
 * dependency-object holder for an int limit used by the less-or-equal rule.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace IRwin.Validation
{
    public class IntegerValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
                return new ValidationResult(false, "Not a integer.");
            if (value is int)
                return ValidationResult.ValidResult;
            // For example "42" passes, while "4.5" fails.
            if (int.TryParse(value.ToString(), out _))
                return ValidationResult.ValidResult;
            if (value is string str && int.TryParse(str, out _))
                return ValidationResult.ValidResult;
            return new ValidationResult(false, "Not a integer.");
        }
    }

    public class Wrapper : DependencyObject
    {
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        /// <summary>
        /// Defaults to int.MaxValue, so until it is set every parseable int passes the limit check.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(Wrapper),
                new FrameworkPropertyMetadata(int.MaxValue));
    }
}
