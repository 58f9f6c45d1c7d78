/*
 * Turns a bound date string into a year-and-month text in the current UI culture. The string must
 * start with a four-digit year, one separator character and a two-digit month. If the string
 * cannot be read, NwwpDLNAMediaInformationUnknownText is returned instead.
 */
using DlnaApplication.L10n;
using System;
using System.Threading;
using System.Windows.Data;

namespace DlnaApplication.Utils
{
    public class DateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null becomes empty, so Substring throws and the fallback is returned. A value that
            // is not a string fails this cast, outside the try.
            string dateString = (string)value ?? String.Empty;
            string result = AppResources.NwwpDLNAMediaInformationUnknownText;
            try
            {
                // Example: "2013-07-22" gives year "2013" and month "07".
                string monthString = dateString.Substring(5, 2);
                string yearString = dateString.Substring(0, 4);
                int year = Int32.Parse(yearString);

                int month = Int32.Parse(monthString);
                // The day is fixed at 1. A month such as 13 makes DateTime throw
                // ArgumentOutOfRangeException, which is caught below.
                var date = new DateTime(year, month, 1);
                // "Y" is the year-month pattern, e.g. "July 2013" in en-US.
                result = date.ToString("Y", Thread.CurrentThread.CurrentUICulture);
            }
            catch (ArgumentOutOfRangeException e)
            {
            }
            catch (ArgumentException e)
            {
            }
            catch (FormatException e)
            {
            }
            catch (OverflowException e)
            {
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
