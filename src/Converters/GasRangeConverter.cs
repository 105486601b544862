using System;
using System.ComponentModel;
using System.Globalization;
using IRwin.Models;

namespace IRwin.Converters
{
    /// <summary>
    /// Turns a GasRange into the one string the settings file stores, "green;yellow;orange;red",
    /// and back.
    /// </summary>
    public class GasRangeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            => destinationType == typeof(string) || base.CanConvertTo(context, destinationType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Anything but a string is left to the base converter, which refuses types it cannot
            // convert.
            if (!(value is string text)) return base.ConvertFrom(context, culture, value);
            string[] parts = text.Split(';');
            // Exactly four fields, one per threshold, so "1;2;3" or "1;2;3;4;5" fail here before
            // any number is read.
            if (parts.Length != 4) throw new FormatException($"Not a gas range: '{text}'");
            // Parsed with the invariant culture so the stored text reads the same under any
            // locale; a field that is not a whole number makes int.Parse throw.
            return new GasRange(int.Parse(parts[0], CultureInfo.InvariantCulture), int.Parse(parts[1], CultureInfo.InvariantCulture),
                                int.Parse(parts[2], CultureInfo.InvariantCulture), int.Parse(parts[3], CultureInfo.InvariantCulture));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Writes the thresholds in the order ConvertFrom hands them to the constructor, so a
            // value read back comes out unchanged.
            if (destinationType == typeof(string) && value is GasRange range)
                return string.Join(";", range.GreenFrom, range.YellowFrom, range.OrangeFrom, range.RedFrom);
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
