using System;
using System.Globalization;
using System.Windows.Data;

namespace IRwin.Converters
{
    /// <summary>
    /// Compares a numeric value with a number given in the parameter as "number|numeric comparison".
    /// </summary>
    internal class CountToBoolConverter : IValueConverter
    {
        #region Numeric Comparison Type enum

        public enum NumericComparisonType
        {
            /// <summary>
            /// Is equal to the number specified.
            /// </summary>
            IsEqualTo,

            /// <summary>
            /// Is not equal to the number specified.
            /// </summary>
            IsNotEqualTo,

            /// <summary>
            /// Is less than the number specified.
            /// </summary>
            IsLessThan,

            /// <summary>
            /// Is greater than the number specified.
            /// </summary>
            IsGreaterThan,

            /// <summary>
            /// Is less than or equal to the number specified.
            /// </summary>
            IsLessThanOrEqual,

            /// <summary>
            /// Is greater than or equal to the number specified.
            /// </summary>
            IsGreaterThanOrEqual
        }

        #endregion

        #region Asthetics

        /// <summary>
        /// Any input it cannot use returns false rather than throwing: a null value or parameter, a
        /// non-numeric value, a malformed parameter or an unknown comparison name.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && parameter != null)
            {
                string configuration = parameter as string;   // Format must be "number|numeric comparison"
                // Values of type char, bool or string are rejected even when they look numeric.
                if (configuration != null &&
                    configuration.Contains("|") &&
                    this.IsNumericType(value.GetType()))
                {
                    // The parameter must contain exactly one '|'. "5|IsEqualTo|x" splits into
                    // three items and gives false.
                    string[] configItems = configuration.Split('|');

                    // the configItems list should have two items, first the number, then the comparison type
                    if (configItems.Length == 2 &&
                        double.TryParse(configItems[0], out double configNumber) &&
                        Enum.TryParse(configItems[1], out NumericComparisonType comparisonType))
                    {
                        // convert the value into double
                        double valueNumber = System.Convert.ToDouble(value);

                        // now do the comparison
                        switch (comparisonType)
                        {
                            // The parameter number is on the left of each comparison. With the
                            // parameter "0|IsLessThan", a count of 3 gives true, because 0 < 3.
                            case NumericComparisonType.IsEqualTo:
                                // An exact double comparison. Values of type float or decimal that
                                // do not convert exactly may fail to match an integral threshold.
                                return configNumber == valueNumber;

                            case NumericComparisonType.IsNotEqualTo:
                                return configNumber != valueNumber;

                            case NumericComparisonType.IsLessThan:
                                // This reads as "the parameter number is less than the value", so
                                // it is true when the value is above the threshold.
                                return configNumber < valueNumber;

                            case NumericComparisonType.IsGreaterThan:
                                // True when the value is below the threshold, for example
                                // "10|IsGreaterThan" with a value of 4.
                                return configNumber > valueNumber;

                            case NumericComparisonType.IsLessThanOrEqual:
                                return configNumber <= valueNumber;

                            case NumericComparisonType.IsGreaterThanOrEqual:
                                return configNumber >= valueNumber;
                        }
                    }
                }
            }

            // if we get here then just return false
            return false;
        }

        /// <summary>
        /// Accepts the built-in integral and floating types, and decimal. The Object branch also
        /// accepts a Nullable&lt;T&gt; whose T is numeric.
        /// </summary>
        protected bool IsNumericType(Type type)
        {
            if (type == null)
            {
                return false;
            }

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte:
                case TypeCode.Decimal:
                case TypeCode.Double:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.SByte:
                case TypeCode.Single:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                    {
                        return true;
                    }

                case TypeCode.Object:
                    {
                        // Recursion depth is at most one, because Nullable cannot wrap another
                        // Nullable.
                        return type.IsGenericType
                            && type.GetGenericTypeDefinition() == typeof(Nullable<>)
                            && this.IsNumericType(Nullable.GetUnderlyingType(type));
                    }
            }

            return false;
        }

        /// <summary>
        /// One-way converter. Any attempt to write back throws.
        /// </summary>
        public virtual object ConvertBack(object value, System.Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
