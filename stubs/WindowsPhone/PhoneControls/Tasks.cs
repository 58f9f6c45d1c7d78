// Stand-in for Microsoft.Phone.Tasks (Microsoft.Phone.dll): the launchers only report what the phone would open.
using System;

namespace Microsoft.Phone.Tasks
{
    public enum ConnectionSettingsType
    {
        WiFi,
        Bluetooth,
        Cellular,
        AirplaneMode
    }

    /// <summary>Opens the browser: here it prints the address and keeps it in LastShown.</summary>
    public sealed class WebBrowserTask
    {
        /// <summary>The address of the last Show(), for the host and tests.</summary>
        public static string LastShown { get; set; }

        public Uri Uri { get; set; }

        public string URL
        {
            get { return Uri == null ? null : Uri.OriginalString; }
            set { Uri = value == null ? null : new Uri(value, UriKind.RelativeOrAbsolute); }
        }

        public void Show()
        {
            if (Uri == null)
            {
                throw new InvalidOperationException("WebBrowserTask: no Uri set.");
            }
            LastShown = Uri.OriginalString;
            Console.WriteLine("WebBrowserTask: " + LastShown);
        }
    }

    /// <summary>Opens a settings page of the phone: here it prints which one and keeps it in LastShown.</summary>
    public sealed class ConnectionSettingsTask
    {
        /// <summary>The settings page of the last Show(), for the host and tests.</summary>
        public static ConnectionSettingsType? LastShown { get; set; }

        public ConnectionSettingsType ConnectionSettingsType { get; set; }

        public void Show()
        {
            LastShown = ConnectionSettingsType;
            Console.WriteLine("ConnectionSettingsTask: " + ConnectionSettingsType);
        }
    }
}
