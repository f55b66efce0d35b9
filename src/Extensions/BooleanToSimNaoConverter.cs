/*
 * A WPF binding converter that shows a bool as "SIM" or "NÃO" and reads it back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BRAVITRA.Extensions
{
    public class BooleanToSimNaoConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is bool boolValue)
                return boolValue ? "SIM" : "NÃO";

            // Null and non-bool values also show as "NÃO".
            return "NÃO";
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Only "SIM", in any letter case, gives true. "NÃO", other text, null and non-strings
            // all give false.
            if (value is string stringValue)
            {
                return stringValue.Equals("SIM", StringComparison.OrdinalIgnoreCase);
            }

            return false;
        }
    }
}
