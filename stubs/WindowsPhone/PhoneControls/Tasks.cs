// Stand-in for Microsoft.Phone.Tasks (Microsoft.Phone.dll): the launchers only report what the phone would open.
using System;

namespace Microsoft.Phone.Tasks
{
    public enum ConnectionSettingsType
    {
        WiFi
    }

    /// <summary>Opens the browser: here it prints the address and keeps it in LastShown.</summary>
    public sealed class WebBrowserTask
    {
        public static string LastShown { get; set; }

        public Uri Uri { get; set; }

        public void Show()
        {
            LastShown = Uri.OriginalString;
            Console.WriteLine("WebBrowserTask: " + LastShown);
        }
    }

    /// <summary>Opens a settings page of the phone: here it prints which one and keeps it in LastShown.</summary>
    public sealed class ConnectionSettingsTask
    {
        public static ConnectionSettingsType? LastShown { get; set; }

        public ConnectionSettingsType ConnectionSettingsType { get; set; }

        public void Show()
        {
            LastShown = ConnectionSettingsType;
            Console.WriteLine("ConnectionSettingsTask: " + ConnectionSettingsType);
        }
    }
}
