/*
 * Uses the converter parameter as an index into the bound collection of XnaImageItem. If the item
 * at that index has the Album media type, its AlbumName is returned. In every other case the
 * result is null.
 */
using DlnaApplication.Model;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;

namespace DlnaApplication.Utils
{
    public class ValidateAlbumName : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A null parameter becomes 0. A non-numeric string throws FormatException, which
                // is caught and gives null.
                int id = System.Convert.ToInt32(parameter);
                ObservableCollection<XnaImageItem> rowItems = value as ObservableCollection<XnaImageItem>;

                // A value that is not an ObservableCollection<XnaImageItem> becomes null here and
                // gives null. So does an index at or past Count.
                if (rowItems != null && id < rowItems.Count)
                {
                    MediaItemBase.MediaExtendedType type = rowItems[id].MediaType;
                    MediaItemBase mediaItem = rowItems[id];
                    if (type == MediaItemBase.MediaExtendedType.Album)
                    {
                        // The item is cast to XnaAlbumItem only after its MediaType has shown it
                        // to be an album.
                        XnaAlbumItem item = mediaItem as XnaAlbumItem;
                        return item.AlbumName;
                    }
                }
            }
            catch (System.FormatException e)
            {
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

}
