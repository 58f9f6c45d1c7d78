/*
 * Checks three start-up paths of the app, each in a freshly made phone folder: a normal start
 * whose recent items carry over into a second start, a start with no driver installed, and a start
 * during a Zune sync. The recent-items test runs two sessions on one folder, in order. The first
 * session checks the set-up popup and the empty recent text, then writes a recent item straight to
 * the database. The second session expects that item on the main page and no popup.
 */
using System;
using System.Linq;
using System.Windows;
using DlnaApplication.Model;
using MediaSharing;
using PhoneHost;
using PhoneStandIn;
using Xunit;
using static DlnaApplication.Tests.PhoneSession;

namespace DlnaApplication.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsMainPageWithEngineUpAndRecentItems()
        {
            string dir = PhoneMaker.Make((phone, folder) =>
            {
                phone.PictureAlbums.Add(new AlbumInfo { Name = "Camera Roll" });
                phone.PictureAlbums[0].Pictures.Add(PhoneMaker.Picture(folder, "a.jpg", 8, 8, 200, new DateTime(2012, 1, 2)));
            });
            Run(dir, typeof(StartTests), "SeedRecentItem");
            Run(dir, typeof(StartTests), "StartAgain");
        }

        [Fact]
        public void MissingDriverShowsInvalidDriverPopup()
        {
            Run(PhoneMaker.Make((phone, folder) => { phone.DriverInstalled = false; }), typeof(StartTests), "InvalidDriver");
        }

        [Fact]
        public void ActiveZuneSyncHoldsTheAppOnZunePageUntilItEnds()
        {
            Run(PhoneMaker.Make((phone, folder) => { phone.ZuneSync = true; }), typeof(StartTests), "ZuneSync");
        }

        public static void InvalidDriver()
        {
            Phone phone = Phone.Launch(null);
            MainPage main = Shown<MainPage>(phone);
            // With DriverInstalled false the main page shows InvalidDriverPopup and keeps its
            // application bar hidden.
            Until(() => Named<FrameworkElement>(main, "InvalidDriverPopup").Visibility == Visibility.Visible, "the invalid driver popup");
            Assert.False(Ui(() => main.ApplicationBar.IsVisible));
            phone.Close();
        }

        public static void ZuneSync()
        {
            Phone phone = Phone.Launch(null);
            // While the folder's ZuneSync flag is set the app stays on the Zune page; clearing the
            // flag and saving the folder lets it go on to the main page.
            Shown<Zune>(phone);
            PhoneFolder folder = PhoneFolder.Load();
            folder.ZuneSync = false;
            folder.Save();
            Shown<MainPage>(phone);
            Until(() => MainPage.popup.IsOpen, "the first start's set-up popup");
            phone.Close();
        }

        public static void SeedRecentItem()
        {
            Phone phone = Phone.Launch(null);
            Until(() => phone.App.RootFrame.Content is MainPage, "the main page");
            Until(() => DMR.Instance().CurrentSSID == "TestNet", "the engine to read the Wi-Fi network");
            MainPage main = (MainPage)Ui(() => phone.App.RootFrame.Content);
            Until(() => MainPage.popup.IsOpen, "the first start's set-up popup");
            Until(() => Named<FrameworkElement>(main, "RecentImageTextBlock").Visibility == Visibility.Visible, "the empty recent items text");
            using (RecentItemDatabase db = new RecentItemDatabase())
            {
                // Inserted as a picture with id PictureBase; SubmitChanges writes it before the
                // phone closes, so the next start can read it.
                db.recentItemsList.InsertOnSubmit(new DatabaseMediaItem(MediaItemBase.ClassType.Image, PhoneFolder.PictureBase));
                db.SubmitChanges();
            }
            phone.Close();
        }

        public static void StartAgain()
        {
            Phone phone = Phone.Launch(null);
            Until(() => phone.App.RootFrame.Content is MainPage, "the main page");
            MainPage main = (MainPage)Ui(() => phone.App.RootFrame.Content);
            // Image0 is the first recent slot; its DataContext becomes the stored item once the
            // main page has read the database.
            Until(() => Named<FrameworkElement>(main, "Image0").DataContext is MediaItemBase, "the recent item on the main page");
            Assert.Equal(PhoneFolder.PictureBase, Ui(() => ((MediaItemBase)Named<FrameworkElement>(main, "Image0").DataContext).MediaId));
            Assert.Equal(Visibility.Collapsed, Ui(() => Named<FrameworkElement>(main, "RecentImageTextBlock").Visibility));
            // The set-up popup stays closed because this is not the folder's first start.
            Assert.False(Ui(() => MainPage.popup.IsOpen));
            phone.Close();
        }
    }
}
