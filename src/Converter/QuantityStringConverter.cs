/*
 * Formats an integer quantity for a one-way binding: zero becomes an empty string, values from
 * 9,500 up are shown in thousands, and smaller ones print as they are.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Wellalin.PICalc.Converter
{
    [ValueConversionAttribute(typeof(int), typeof(string))]
    public class QuantityStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int quantity = (int)value;
            if (quantity == 0)
            {
                return "";
            }
            // Adjust to k if needs to.
            if (quantity >= 9500)
            {
                // At least one decimal and up to three are kept: 9,500 gives "9.5k" and 12,345
                // gives "12.345k".
                return (quantity / 1000.0).ToString("0.0##k");
            }
            return quantity.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
