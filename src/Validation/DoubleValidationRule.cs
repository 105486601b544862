/*
 * Accepts a binding value when it is a double or its text parses as one; null and anything else
 * fail with the same message.
 */
using System.Globalization;
using System.Windows.Controls;

namespace IRwin.Validation
{
    public class DoubleValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
                return new ValidationResult(false, "Not a double.");
            if (value is double)
                return ValidationResult.ValidResult;
            // Parsing the ToString output lets other numeric types, such as a boxed int, pass as
            // well.
            if (double.TryParse(value.ToString(), out _))
                return ValidationResult.ValidResult;
            if (value is string str && double.TryParse(str, out _))
                return ValidationResult.ValidResult;
            return new ValidationResult(false, "Not a double.");
        }
    }
}
