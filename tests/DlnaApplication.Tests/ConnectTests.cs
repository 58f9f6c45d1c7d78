/*
 * Checks connecting to a renderer picked in the device list, reconnecting by itself on the next
 * launch, dropping the connection when that renderer leaves, and the Wi-Fi set-up path when the
 * phone has no Wi-Fi. The first [Fact] runs Connect and then ReconnectThenLoseRenderer on the same
 * folder, in that order: the second scenario relies on the "Hall TV" choice made and remembered in
 * the first.
 */
using System.Linq;
using System.Windows.Controls;
using DlnaApplication.L10n;
using DlnaApplication.Model;
using Microsoft.Phone.Tasks;
using MediaSharing;
using PhoneHost;
using PhoneStandIn;
using Xunit;
using static DlnaApplication.Tests.PhoneSession;

namespace DlnaApplication.Tests
{
    public class ConnectTests
    {
        [Fact]
        public void TapOnRendererConnectsIsRememberedAndItsLeavingDropsTheConnection()
        {
            // Two renderers, so the scenario has to pick one by name rather than by its place in
            // the list.
            string dir = PhoneMaker.Make((phone, folder) =>
            {
                phone.Renderers.Add(new RendererInfo { Udn = "uuid:tv-1", Name = "Kitchen TV" });
                phone.Renderers.Add(new RendererInfo { Udn = "uuid:tv-2", Name = "Hall TV" });
            });
            Run(dir, typeof(ConnectTests), "Connect");
            Run(dir, typeof(ConnectTests), "ReconnectThenLoseRenderer");
        }

        [Fact]
        public void WithoutWifiSettingsShowsTheSetUpTextAndOpensWifiSettings()
        {
            // A null Wi-Fi on the phone is what leads the settings page to show the Wi-Fi set-up
            // text.
            Run(PhoneMaker.Make((phone, folder) => { phone.Wifi = null; }), typeof(ConnectTests), "NoWifi");
        }

        public static void NoWifi()
        {
            Phone phone = Phone.Launch(null);
            Shown<MainPage>(phone);
            // popup and buttonOne are static members of MainPage; the set-up popup must be open
            // before its button is clicked.
            Until(() => MainPage.popup.IsOpen, "the first start's set-up popup");
            Ui(() => MainPage.buttonOne.RaiseClick());
            Settings settings = Shown<Settings>(phone);
            Until(() => Named<TextBlock>(settings, "WifiEnable").Text == AppResources.NwwpDLNAConnectionScreenWiFiSetupListItem2Text, "the Wi-Fi set-up text");
            Tap(settings, "WifiEnable");
            Until(() => ConnectionSettingsTask.LastShown == ConnectionSettingsType.WiFi, "the phone's Wi-Fi settings");
            phone.Close();
        }

        public static void Connect()
        {
            Phone phone = Phone.Launch(null);
            MainPage main = Shown<MainPage>(phone);
            // The connection text is tapped only once the engine reports the network name.
            Until(() => DMR.Instance().CurrentSSID == "TestNet", "the engine to read the Wi-Fi network");
            Tap(main, "ConnectionTextBlock");
            Settings settings = Shown<Settings>(phone);
            Tap(settings, "ShareContent");
            Device_list list = Shown<Device_list>(phone);
            ListBox devices = Named<ListBox>(list, "DeviceListBox");
            Until(() => devices.Items.Count == 2, "both renderers in the device list");

            // The index is looked up by name on the UI thread, because the scenario does not rely
            // on the order of the list.
            int hall = Ui(() => devices.Items.Cast<DMRInformation>().ToList().FindIndex(d => d.Name == "Hall TV"));
            TapItem(devices, hall);
            Until(() => DMR.Instance().ConnectionState == DMRConnection.StateType.connected, "the connection");
            // uuid:tv-2 is the Udn given to "Hall TV" in the folder.
            Assert.Equal("uuid:tv-2", Renderers.SelectedUdn);
            // Once connected, the app puts its splash logo on the renderer as an integrated photo
            // with external JPEG data.
            Until(() => Renderers.ItemType == MediaType.IntegratedPhoto && Renderers.ExternalJpeg != null, "the splash logo on the renderer");

            phone.Close();
            // Checked after Close: closing the phone is expected to leave the renderer stopped.
            Assert.Equal((uint)RenderState.STOPPED, Renderers.State);
        }

        public static void ReconnectThenLoseRenderer()
        {
            Phone phone = Phone.Launch(null);
            // No tap here: the new launch must reconnect to the renderer remembered by Connect.
            Until(() => DMR.Instance().ConnectionState == DMRConnection.StateType.connected, "the app to reconnect by itself");
            Assert.Equal("uuid:tv-2", Renderers.SelectedUdn);

            PhoneFolder folder = PhoneFolder.Load();
            // Taking the renderer out of the folder stands for it leaving the network, and the app
            // must then clear the selected Udn.
            folder.Renderers.RemoveAll(r => r.Udn == "uuid:tv-2");
            folder.Save();
            Until(() => DMR.Instance().ConnectionState != DMRConnection.StateType.connected, "the connection to drop");
            Assert.Null(Renderers.SelectedUdn);
            phone.Close();
        }
    }
}
