/*
 * Renders a TimeSpan as whole days and hours, with singular or plural units, for a one-way
 * binding, and returns an empty string for a zero span.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Wellalin.PICalc.Converter
{
    [ValueConversionAttribute(typeof(TimeSpan), typeof(string))]
    public class TimeSpanStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan span = (TimeSpan)value;
            if (span == TimeSpan.Zero)
            {
                return "";
            }

            // Under a day only the Hours component is shown, and minutes and seconds are dropped:
            // 2 hours 45 minutes gives "2 hours".
            if (span.TotalHours < 24)
            {
                // Hours.
                if (span.Hours == 1)
                {
                    return span.Hours.ToString() + " hour";
                }
                else
                {
                    return span.Hours.ToString() + " hours";
                }
            }
            else
            {
                // A day or more shows the days, then the hours only if they are nonzero: 1 day 3
                // hours gives "1 day 3 hours", and exactly 2 days gives "2 days".
                string d;
                if (span.Days == 1)
                {
                    d = span.Days.ToString() + " day";
                }
                else
                {
                    d = span.Days.ToString() + " days";
                }
                if (span.Hours > 0)
                {
                    if (span.Hours == 1)
                    {
                        d += " " + span.Hours.ToString() + " hour";
                    }
                    else
                    {
                        d += " " + span.Hours.ToString() + " hours";
                    }
                }
                return d; 
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
