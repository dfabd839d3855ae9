using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PSTInsight
{
    /// <summary>
    /// A value converter that converts a boolean value to a System.Windows.Visibility value.
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts a Boolean value to a Visibility value.
        /// </summary>
        /// <param name="value">The Boolean value to convert.</param>
        /// <param name="targetType">The type of the target property.</param>
        /// <param name="parameter">An optional parameter.</param>
        /// <param name="culture">The culture information.</param>
        /// <returns>Visibility.Visible if the input is true, Visibility.Collapsed if false.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a bool, including null, collapses the element instead of
            // throwing.
            if (value is bool boolValue)
            {
                // Collapsed rather than Hidden, so a hidden element takes no layout space.
                return boolValue ? Visibility.Visible : Visibility.Collapsed;
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Converts a Visibility value back to a Boolean value.
        /// </summary>
        /// <param name="value">The Visibility value to convert back.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">An optional parameter.</param>
        /// <param name="culture">The culture information.</param>
        /// <returns>True if the Visibility value is Visible, false otherwise.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Visible maps back to true; Hidden, Collapsed and any value that is not a
            // Visibility all give false.
            if (value is Visibility visibility)
            {
                return visibility == Visibility.Visible;
            }
            return false;
        }
    }

}
