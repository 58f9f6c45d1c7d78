/*
 * Binding converter that maps true to Visible and false to Collapsed, and maps back Visible to
 * true and any other value to false.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace DlnaApplication {
  public class VisibilityConverter : IValueConverter {
    public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
      // A null or non-bool value throws on this cast.
      bool val = ( bool )value;
      return val?Visibility.Visible:Visibility.Collapsed;
    }

    public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
      Visibility val = ( Visibility )value;
      return ( val == Visibility.Visible );
    }
  }
}
