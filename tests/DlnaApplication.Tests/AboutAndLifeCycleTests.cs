/*
 * Checks the About and Help pages reached from the main page's menu, and that a deactivated app
 * hears about no newly found renderer until it is activated again. Each [Fact] prepares a phone
 * folder with PhoneMaker.Make, adding renderers only where the scenario needs them, and passes it
 * to Run together with the name of a public static scenario method of this class. Each scenario
 * launches the phone, drives the pages through Ui, Tap and Until, and closes the phone.
 */
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Xml.Linq;
using DlnaApplication.L10n;
using DlnaApplication.Model;
using MediaSharing;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using PhoneHost;
using PhoneStandIn;
using Xunit;
using static DlnaApplication.Tests.PhoneSession;

namespace DlnaApplication.Tests
{
    public class AboutAndLifeCycleTests
    {
        [Fact]
        public void AboutShowsManifestVersionAndOpensPrivacyAddress()
        {
            Run(PhoneMaker.Make((phone, folder) => { }), typeof(AboutAndLifeCycleTests), "About");
        }

        [Fact]
        public void DeactivatedAppHearsNoDiscoveryUntilActivated()
        {
            string dir = PhoneMaker.Make((phone, folder) =>
            {
                phone.Renderers.Add(new RendererInfo { Udn = "uuid:tv-1", Name = "Kitchen TV" });
            });
            Run(dir, typeof(AboutAndLifeCycleTests), "DeactivateAndActivate");
        }

        /// <summary>
        /// Takes the first application bar menu item whose text equals the given localized text, so
        /// First throws if the menu has no such item, and raises its Click inside Ui.
        /// </summary>
        private static void ClickMenuItem(MainPage main, string text)
        {
            Ui(() => main.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>().First(m => m.Text == text).RaiseClick());
        }

        public static void About()
        {
            Phone phone = Phone.Launch(null);
            MainPage main = Shown<MainPage>(phone);
            ClickMenuItem(main, AppResources.NwwpDLNAMainPanoramaAboutMenuItemText);
            About about = Shown<About>(phone);
            // The expected version is the Version attribute of the one App element in
            // WMAppManifest.xml of the current folder; Single throws when there is none or more
            // than one.
            string version = (string)XDocument.Load("WMAppManifest.xml").Descendants("App").Single().Attribute("Version");
            Until(() => Named<TextBlock>(about, "VersionText").Text == AppResources.NwwpDLNAVersionText + " " + version, "the version text");
            Tap(about, "PrivacyBlock");
            // Only the ending of the address handed to WebBrowserTask is checked, so the host part
            // may be anything.
            Assert.EndsWith("/privacy/policy", WebBrowserTask.LastShown);

            Ui(() => phone.App.RootFrame.GoBack());
            Shown<MainPage>(phone);
            ClickMenuItem(main, AppResources.NwwpDLNAMainPanoramaHelpMenuItemText);
            Help help = Shown<Help>(phone);
            Assert.Equal(AppResources.NwwpDLNAHelpText, Named<TextBlock>(help, "HelpText").Text);
            phone.Close();
        }

        public static void DeactivateAndActivate()
        {
            Phone phone = Phone.Launch(null);
            Shown<MainPage>(phone);
            // Deactivation waits until the folder's one renderer is listed, so that the count of 1
            // checked later comes from before deactivation.
            Until(() => DMR.Instance().DeviceList != null && DMR.Instance().DeviceList.Count == 1, "the first renderer to be discovered");
            Ui(() => PhoneApplicationService.Current.RaiseDeactivated());
            // Callbacks delivered so far; while the app is deactivated this count must not grow.
            int delivered = Renderers.CallbacksDelivered;

            // The renderer is added by rewriting the phone folder while the app runs, and Until
            // first waits for the engine side to see it.
            PhoneFolder folder = PhoneFolder.Load();
            folder.Renderers.Add(new RendererInfo { Udn = "uuid:tv-2", Name = "Hall TV" });
            folder.Save();
            Until(() => Renderers.Present.Contains("uuid:tv-2"), "the engine to see the new renderer");
            // Until passes as soon as the engine sees the renderer, so the half second gives a
            // callback time to arrive if the app were still listening.
            Thread.Sleep(500);
            Assert.Equal(delivered, Renderers.CallbacksDelivered);
            Assert.Equal(1, Ui(() => DMR.Instance().DeviceList.Count));

            Ui(() => PhoneApplicationService.Current.RaiseActivated());
            // After activation the app catches up on the renderer it missed while deactivated.
            Until(() => DMR.Instance().DeviceList.Count == 2, "the new renderer to be listed after activation");
            phone.Close();
        }
    }
}
