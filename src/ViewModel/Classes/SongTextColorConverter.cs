using System;
using System.Windows;
using System.Windows.Data;

namespace DlnaApplication.ViewModel.Classes
{
    /// <summary>
    /// Converts the boolean IsBeingPlayed to Brush
    /// If song is being played (True), returns the accent brush(highlighted),
    /// otherwise (false) returns the foreground brush
    /// </summary>
    public class SongTextColorConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed bool; null or any other type throws on the cast.
            if ((bool)value)
            {
                // A resource under either key that is not a SolidColorBrush makes the cast throw.
                return (System.Windows.Media.SolidColorBrush)Application.Current.Resources["PhoneAccentBrush"];
            }
            else
            {
                return (System.Windows.Media.SolidColorBrush)Application.Current.Resources["DlnaForegroundBrush"];
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            // One-way only: converting back always yields null.
            return null;
        }

        #endregion
    }
}
