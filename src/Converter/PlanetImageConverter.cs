/*
 * Turns a planet type name into a bitmap from the application's Planets resource folder, for a
 * one-way image binding.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace Wellalin.PICalc.Converter
{
    [ValueConversionAttribute(typeof(string), typeof(ImageSource))]
    public class PlanetImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The name is used as the file stem, so "Gas" loads Planets/Gas.png from the packed
            // resources.
            string url = "pack://application:,,,/Planets/" + value.ToString() + ".png";
            return new BitmapImage(new Uri(url));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
