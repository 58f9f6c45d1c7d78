using System.Windows;
using System.Windows.Controls;
using DlnaApplication.Model;
using DlnaApplication.View.Pages.Server;
using MediaSharing;
using Microsoft.Phone.Controls;
using PhoneHost;
using Xunit;
using static DlnaApplication.Tests.PhoneSession;

namespace DlnaApplication.Tests
{
    public class ServerTests
    {
        [Fact]
        public void AllowingTheCurrentNetworkRunsTheLocalServerAndIsKeptAcrossARestart()
        {
            // An empty folder still has the Wi-Fi network TestNet set by PhoneMaker.Make, which
            // the server page lists.
            string dir = PhoneMaker.Make((phone, folder) => { });
            Run(dir, typeof(ServerTests), "AllowCurrentNetwork");
            Run(dir, typeof(ServerTests), "RestartThenDisallow");
        }

        [Fact]
        public void LeavingTheServerPageWithoutAChangeGoesBackToSettings()
        {
            string dir = PhoneMaker.Make((phone, folder) => { });
            Run(dir, typeof(ServerTests), "LookAndLeave");
        }

        public static void LookAndLeave()
        {
            Phone phone = Phone.Launch(null);
            OpenServerPage(phone);
            // Back with nothing changed must return to Settings.
            Ui(() => phone.App.RootFrame.RaiseBackKeyPress());
            Shown<Settings>(phone);
            phone.Close();
        }

        /// <summary>Main page, connection, Settings, advanced: the server page.</summary>
        private static ComboBox OpenServerPage(Phone phone)
        {
            MainPage main = Shown<MainPage>(phone);
            Until(() => DMR.Instance().CurrentSSID == "TestNet", "the engine to read the Wi-Fi network");
            Tap(main, "ConnectionTextBlock");
            Settings settings = Shown<Settings>(phone);
            Ui(() => Named<Button>(settings, "AdvanceButton").RaiseClick());
            ServerPage page = Shown<ServerPage>(phone);
            ComboBox networks = Named<ComboBox>(page, "NetworkListBox");
            // The list holds only the current network, TestNet.
            Until(() => networks.Items.Count == 1, "the current network in the server page's list");
            return networks;
        }

        /// <summary>Allows or disallows the listed network as a finger on its switch, and waits for the page's progress bar to stop.</summary>
        private static void Switch(ComboBox networks)
        {
            Ui(() => Toggle(networks).RaiseClick());
            // The page is read from the root frame at call time, since it is not passed in.
            ServerPage page = Ui(() => (ServerPage)((PhoneApplicationFrame)Application.Current.RootVisual).Content);
            PerformanceProgressBar bar = Named<PerformanceProgressBar>(page, "SharingInProgressWaitBar");
            // The bar stops being indeterminate when the request ends; checking Renderers earlier
            // could see the old state.
            Until(() => !bar.IsIndeterminate, "the page to finish the request");
        }

        private static ToggleSwitch Toggle(ComboBox networks)
        {
            // The container of the first and only row holds the ToggleSwitch.
            return Ui(() => (ToggleSwitch)((ContentControl)networks.ItemContainerGenerator.ContainerFromIndex(0)).Content);
        }

        public static void AllowCurrentNetwork()
        {
            Phone phone = Phone.Launch(null);
            ComboBox networks = OpenServerPage(phone);
            Assert.Equal("TestNet", Ui(() => ((ServerItem)networks.Items[0]).Ssid));
            Assert.Equal("TestNet", Ui(() => Toggle(networks).Header));
            // A fresh folder starts with the network not allowed and no server running.
            Assert.False(Ui(() => Toggle(networks).IsChecked.Value));
            Assert.False(Renderers.LocalServerRunning);

            Switch(networks);
            Assert.True(Renderers.LocalServerRunning);
            Assert.Equal("TestNet", Renderers.LocalServerSsid);
            Assert.Equal(new[] { "TestNet" }, Renderers.AllowedNetworks);
            Assert.True(Ui(() => ((ServerItem)networks.Items[0]).Allowed));
            phone.Close();
        }

        public static void RestartThenDisallow()
        {
            Phone phone = Phone.Launch(null);
            // Waited for before any navigation, since the saved allowed network alone must start
            // the server.
            Until(() => Renderers.LocalServerRunning, "the saved allowed network to start the local server");
            ComboBox networks = OpenServerPage(phone);
            Assert.True(Ui(() => Toggle(networks).IsChecked.Value));
            Assert.Equal("allowed", Ui(() => Toggle(networks).Content));

            Switch(networks);
            Assert.False(Renderers.LocalServerRunning);
            // Disallowing removes TestNet, which leaves no allowed network, and stops the server.
            Assert.Empty(Renderers.AllowedNetworks);
            Assert.False(Ui(() => ((ServerItem)networks.Items[0]).Allowed));
            Assert.Equal("not allowed", Ui(() => Toggle(networks).Content));
            phone.Close();
        }
    }
}
