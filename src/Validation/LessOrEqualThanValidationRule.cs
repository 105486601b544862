/*
 * Adds an inclusive upper limit to the integer check: with a limit of 5, input 5 passes and 6
 * fails.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace IRwin.Validation
{
    [ContentProperty("LessThan")]
    public class LessOrEqualThanValidationRule : IntegerValidationRule
    {
        public Wrapper LessThan { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Parse failures return the base result, so the comparison only sees values whose text
            // is an int.
            if (base.Validate(value, cultureInfo).IsValid == false)
                return base.Validate(value, cultureInfo);
 
             if (Convert.ToInt32(value) <= LessThan.Value)
                return ValidationResult.ValidResult;
 
             return new ValidationResult(false, "Greater than the value.");
        }
    }
}
