// Stand-in for Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation: Wi-Fi is on when the phone folder names a Wi-Fi network.
using System;
using PhoneStandIn;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public static class DeviceNetworkInformation
    {
        public static bool IsWiFiEnabled
        {
            // Reads phone.json on every call and throws when PHONE_DIR or the file is missing; the
            // phone's property only reports the Wi-Fi setting.
            get { return PhoneFolder.Load().Wifi != null; }
        }
    }
}
