/*
 * Picks PhoneAccentBrush when the value is the string "On" or the bool true. Otherwise it picks
 * DlnaForegroundBrush. Both brushes are looked up in the application resources on every call.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;

namespace DlnaApplication.Utils
{
    public class TextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The type is checked by its full name. A null value throws NullReferenceException
            // here.
            if (value.GetType().FullName.Equals("System.String"))
            {
                // The match is exact and case-sensitive, so "on" gets the foreground brush.
                if (value.Equals("On"))
                {
                    return (SolidColorBrush)Application.Current.Resources["PhoneAccentBrush"];
                }
                return (SolidColorBrush)Application.Current.Resources["DlnaForegroundBrush"];
            }
            // Any value that is neither a string nor a bool throws InvalidCastException.
            if ((bool)value)
            {
                return (SolidColorBrush)Application.Current.Resources["PhoneAccentBrush"];
            }
            return (SolidColorBrush)Application.Current.Resources["DlnaForegroundBrush"];

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: converting back always yields null.
            return null;
        }
    }
}
