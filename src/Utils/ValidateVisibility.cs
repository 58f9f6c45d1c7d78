/*
 * Uses the converter parameter as an index into the bound collection of XnaImageItem. The result
 * is Visible or Collapsed, taken from that item's IsBorderVisible flag.
 */
using DlnaApplication.Model;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;

namespace DlnaApplication.Utils
{
    /// <summary>
    /// Checks settings to see if a specific item should be visibile(used for border)
    /// </summary>
    public class ValidateVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {

                // Parsing works as in ValidateAlbumName. Here InvalidCastException is caught too,
                // for example when the parameter's type cannot be converted to Int32.
                int id = System.Convert.ToInt32(parameter);
                ObservableCollection<XnaImageItem> rowItems = value as ObservableCollection<XnaImageItem>;
                // Example: parameter "2" with three items reads the third item's IsBorderVisible.
                if (rowItems != null && id < rowItems.Count)
                    return (rowItems[id].IsBorderVisible) ? Visibility.Visible : Visibility.Collapsed;


            }
            catch (System.FormatException e)
            {

            }
            catch (System.InvalidCastException e)
            {

            }
            // Collapsed is the fallback for a null or wrongly typed collection, an index at or
            // past Count, and any caught parse failure.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

}
