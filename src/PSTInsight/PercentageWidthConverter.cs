using System;
using System.Globalization;
using System.Windows.Data;

namespace PSTInsight
{
    /// <summary>
    /// A value converter that calculates a percentage of a given width.
    /// </summary>
    public class PercentageWidthConverter : IValueConverter
    {
        /// <summary>
        /// Converts a double value to a percentage of the given width.
        /// </summary>
        /// <param name="value">The width value to convert.</param>
        /// <param name="targetType">The type of the target property.</param>
        /// <param name="parameter">The percentage to apply, as a string.</param>
        /// <param name="culture">The culture information.</param>
        /// <returns>The calculated width.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter is the percentage as text. TryParse with no culture uses the current
            // culture's number format. Example: a width of 300 with "50" gives 150.
            if ((value is double width) && (parameter is string param && double.TryParse(param, out double percentage)))
            {
                return width * percentage / 100;
            }
            // When either input cannot be used, a boxed int 0 is returned, giving the target zero
            // width.
            return 0;
        }

        /// <summary>
        /// Converts a value back to the original value. This conversion is not supported by this converter.
        /// </summary>
        /// <param name="value">The value to convert back.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>This method always throws a NotSupportedException.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
