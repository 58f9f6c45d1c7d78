/*
 * Converts a bool to a brush: true gives the app's PhoneAccentBrush resource and false gives a new
 * gray brush.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace DlnaApplication
{
    public class BoolColorConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if ((bool)value)
            {
                return (System.Windows.Media.SolidColorBrush)App.Current.Resources["PhoneAccentBrush"];
            }
            else
            {
                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
            }
        }
        /// <summary>
        /// Conversion back is not supported and always yields null, so a two-way binding would
        /// write null to its source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
