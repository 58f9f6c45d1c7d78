/*
 * Turns a media id into a thumbnail BitmapImage for data binding. It asks the media share
 * interface for the thumbnail data as a string, converts that string to a stream, and sets the
 * stream as the image source. An id of 0, an empty result, or any of the caught exceptions gives
 * the bundled album icon instead. ConvertBack is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using DlnaApplication.Utils;
using DlnaApplication.ViewModel.Classes;
using MediaSharing;
using DlnaApplication.Model;
using System.Runtime.InteropServices;

namespace DlnaApplication.View.Converter
{
    public class ThumbnailConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            
            // A direct unboxing cast, outside the try. A value that is not a boxed uint throws
            // InvalidCastException to the binding.
            uint mediaId = (uint)value;

            BitmapImage result = new BitmapImage();
            bool success = false;

            if (mediaId != 0)
            {
                try
                {
                    string albumartUrl;
                    MediaComBridge.mediaShareInterface.GetImage(mediaId, ArtSize.Thumbnail, out albumartUrl);
                    if (!String.IsNullOrEmpty(albumartUrl))
                    {
                        System.IO.Stream stream = MediaComConverters.StringToMS(albumartUrl);
                        result.SetSource(stream);
                    }
                    else throw new ArgumentNullException("value");
                    success = true;
                }
                catch (COMException)
                {
                    result.UriSource = null;
                }
                catch (ArgumentException) {
                }
                catch (InvalidOperationException)
                {
                }
                catch (System.IO.IOException)
                {
                }
                catch (NotSupportedException)
                {
                }

            }

            // success is set only after SetSource returns, so every failure path, and an id of 0,
            // reaches the fallback.
            if (!success)
            {

                result.UriSource = new Uri("/Icons/album_156x156.png", UriKind.Relative);
            }
            return result;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
