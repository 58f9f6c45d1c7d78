/*
 * Maps a bool to one of two localized strings. The strings are read into fields when each
 * converter instance is created, so a later culture change does not reach an existing instance.
 */
using System;
using System.Windows.Data;
using L10N = DlnaApplication.L10n.AppResources;

namespace DlnaApplication.Utils
{
    public class ServerConnectionConverter : IValueConverter
    {
        string allowedstr = L10N.NwwpDLNAAdvancedScreenAllowedListItem2Text;
        string disallowedstr = L10N.NwwpDLNAAdvancedScreenDisallowedListItem2Text;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value throws here, because nothing is caught.
            bool allowed = (bool)value;

            if (allowed)
            {
                return allowedstr;
            }
            else
            {
                return disallowedstr;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack repeats the forward mapping, so it returns a string rather than a bool.
            bool allowed = (bool)value;

            if (allowed)
            {
                return allowedstr;
            }
            else
            {
                return disallowedstr;
            }
        }
    }
}
