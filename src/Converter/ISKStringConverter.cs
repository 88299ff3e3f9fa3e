/*
 * Formats a double ISK amount for a one-way WPF binding, returning an empty string for zero and
 * shortening larger sums by size.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Wellalin.PICalc.Converter
{
    [ValueConversionAttribute(typeof(double), typeof(string))]
    public class ISKStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double iskValue = (double)value;
            if (iskValue == 0)
            {
                return "";
            }
            // From 950,000 up, the sum is shown in millions to one decimal: 1,234,567 gives
            // 1.234567, rounded to "1.2M ISK".
            if (iskValue >= 950000)
            {
                iskValue /= 1000000;
                iskValue = Math.Round(iskValue, 1);
                return iskValue.ToString("0.0M ISK");
            }
            // From 100,000 up, the sum is rounded to the nearest ten thousand: 249,999 gives
            // 24.9999, then 25, then "250k ISK".
            if (iskValue >= 100000)
            {
                iskValue /= 10000;
                iskValue = Math.Round(iskValue, 0) * 10;
                return iskValue.ToString("0k ISK");
            }
            // Below 100,000, the sum is rounded to the nearest thousand: 12,345 gives "12,000
            // ISK".
            iskValue /= 1000;
            iskValue = Math.Round(iskValue, 0) * 1000;
            return iskValue.ToString("#,0 ISK");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
