/*
 * Turns a bool into a column label: false gives "From" and true gives "To", while converting back
 * throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PSTInsight
{
    class FromToConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws on null or non-bool input.
            if (!(bool)value)
                return "From";
            else
                return "To";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
