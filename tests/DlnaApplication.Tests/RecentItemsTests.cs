/*
 * Checks the main page's recent items across restarts. Each fact runs several scenarios in turn
 * with PhoneSession.Run on one phone folder, so what one app start saves is what the next start
 * reads. ShareTwoPictures shares b and then a, so a later start is expected to list a
 * (PictureBase) first and b (PictureBase + 1) second. Other scenarios tap and double tap those
 * items, start from a Pictures hub token, or compare two MixedMediaLibrary lists directly.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DlnaApplication.Model;
using DlnaApplication.Utils;
using MediaSharing;
using PhoneHost;
using PhoneStandIn;
using Xunit;
using static DlnaApplication.Tests.PhoneSession;

namespace DlnaApplication.Tests
{
    public class RecentItemsTests
    {
        [Fact]
        public void SharedItemsShowNewestFirstAfterRestartAndDoubleTapSharesAgain()
        {
            string dir = PhoneMaker.Make((phone, folder) =>
            {
                phone.Renderers.Add(new RendererInfo { Udn = "uuid:tv-1", Name = "Kitchen TV" });
                phone.PictureAlbums.Add(new AlbumInfo { Name = "Camera Roll" });
                phone.PictureAlbums[0].Pictures.Add(PhoneMaker.Picture(folder, "a.jpg", 8, 8, 200, new DateTime(2012, 1, 2)));
                phone.PictureAlbums[0].Pictures.Add(PhoneMaker.Picture(folder, "b.jpg", 8, 8, 100, new DateTime(2012, 1, 3)));
            });
            // Two starts on one folder: the second sees only what the first left behind in it.
            Run(dir, typeof(RecentItemsTests), "ShareTwoPictures");
            Run(dir, typeof(RecentItemsTests), "TapAndDoubleTapRecentItems");
        }

        [Fact]
        public void PicturesHubPictureGoesToTheRememberedRendererAndTheNextStartListsTheRecentItems()
        {
            string dir = PhoneMaker.Make((phone, folder) =>
            {
                phone.Renderers.Add(new RendererInfo { Udn = "uuid:tv-1", Name = "Kitchen TV" });
                phone.PictureAlbums.Add(new AlbumInfo { Name = "Camera Roll" });
                phone.PictureAlbums[0].Pictures.Add(PhoneMaker.Picture(folder, "a.jpg", 8, 8, 200, new DateTime(2012, 1, 2)));
                phone.PictureAlbums[0].Pictures.Add(PhoneMaker.Picture(folder, "b.jpg", 24, 16, 30, new DateTime(2012, 1, 3)));
            });
            Run(dir, typeof(RecentItemsTests), "ShareTwoPictures");
            // The hub start follows the two shares; the plain start after it must still list both
            // pictures, a first and b second.
            Run(dir, typeof(RecentItemsTests), "StartFromPicturesHub");
            Run(dir, typeof(RecentItemsTests), "StartAfterPicturesHub");
        }

        [Fact]
        public void ShownRecentListIsChangedWhenTheStoredOneHasMoreItems()
        {
            // An empty folder is enough, since the scenario builds both lists itself.
            Run(PhoneMaker.Make((phone, folder) => { }), typeof(RecentItemsTests), "CompareRecentLists");
        }

        public static void CompareRecentLists()
        {
            MixedMediaLibrary shown = new MixedMediaLibrary();
            MixedMediaLibrary stored = new MixedMediaLibrary();
            shown.Add(new VideoItem(PhoneFolder.VideoBase));
            stored.Add(shown[0]);
            // With the same single item in both lists, the shown list contains the stored one in
            // order.
            Assert.True(shown.ContainsAllInOrder(stored));
            stored.Add(new VideoItem(PhoneFolder.VideoBase + 1));
            // The stored list now holds one item more than the shown one, so the check returns
            // false.
            Assert.False(shown.ContainsAllInOrder(stored));
        }

        public static void ShareTwoPictures()
        {
            Phone phone = Phone.Launch(null);
            MainPage main = Shown<MainPage>(phone);
            main = ConnectFromMainPage(phone);
            // Index 1 goes first, so b is the older share and a, shared next, is the newest.
            SharePicture(phone, main, 1);
            // Three presses go from the share page to the album, then to the Pictures page, then
            // to the main page.
            for (int back = 0; back < 3; back++)
            {
                Ui(() => phone.App.RootFrame.RaiseBackKeyPress());
            }
            main = Shown<MainPage>(phone);
            SharePicture(phone, main, 0);
            phone.Close();
        }

        public static void TapAndDoubleTapRecentItems()
        {
            Phone phone = Phone.Launch(null);
            MainPage main = ListsBothPictures(phone);
            // The renderer remembered from the first start connects by itself, without the
            // Settings route.
            Until(() => DMR.Instance().ConnectionState == DMRConnection.StateType.connected, "the remembered renderer");

            // A tap opens the item: the picture sharing page, which shows it on the renderer
            Tap(main, "Image0");
            Shown<SharePicture>(phone);
            // Image0 holds the newest item, a, whose id is PictureBase.
            Until(() => Renderers.ItemId == PhoneFolder.PictureBase && Renderers.State == (uint)RenderState.PLAYING, "the renderer to show the tapped picture");
            Ui(() => phone.App.RootFrame.RaiseBackKeyPress());
            main = Shown<MainPage>(phone);

            // A double tap shares it again at once, staying on the main page
            Until(() => RecentId(main, "Image1") == PhoneFolder.PictureBase + 1, "the older picture second on the main page");
            Ui(() =>
            {
                // Tap and double tap run in one dispatcher call, as a real double tap is preceded
                // by a single tap. The double tap must share b without leaving the main page.
                UIElement older = Named<UIElement>(main, "Image1");
                older.RaiseTap();
                older.RaiseDoubleTap();
            });
            Until(() => Renderers.ItemId == PhoneFolder.PictureBase + 1 && Renderers.State == (uint)RenderState.PLAYING, "the renderer to show the older picture again");
            Assert.Equal(MediaType.Photo, Renderers.ItemType);
            // The double tap must not have opened the share page.
            Assert.IsType<MainPage>(Ui(() => phone.App.RootFrame.Content));
            phone.Close();
        }

        public static void StartFromPicturesHub()
        {
            // Picture 1 of Camera Roll is b, 24 by 16; the app gets its token as if started from
            // the hub.
            PictureInfo picture = PhoneFolder.Load().PictureAlbums[0].Pictures[1];
            Phone phone = Phone.Launch("/MainPage.xaml?token=" + picture.Token);
            // Settings first (the engine is not up yet), then the remembered renderer connects by itself and the share goes on
            Shown<SharePicture>(phone);
            Until(() => Renderers.ItemType == MediaType.IntegratedPhoto && Renderers.State == (uint)RenderState.PLAYING, "the renderer to show the hub's picture");
            // The bytes sent must equal the file's bytes exactly, so b goes out unchanged.
            Assert.Equal(File.ReadAllBytes(Path.Combine(PhoneFolder.Path, picture.File)), Renderers.ExternalJpeg);
            phone.Close();
        }

        public static void StartAfterPicturesHub()
        {
            Phone phone = Phone.Launch(null);
            ListsBothPictures(phone);
            phone.Close();
        }

        /// <summary>The main page once its recent items list the two shared pictures, newest first.</summary>
        private static MainPage ListsBothPictures(Phone phone)
        {
            MainPage main = Shown<MainPage>(phone);
            // Image1 gets a MediaItemBase only once both items are listed, so this wait marks the
            // list as complete.
            Until(() => Named<FrameworkElement>(main, "Image1").DataContext is MediaItemBase, "two recent items on the main page");
            Assert.Equal(PhoneFolder.PictureBase, RecentId(main, "Image0"));
            Assert.Equal(PhoneFolder.PictureBase + 1, RecentId(main, "Image1"));
            return main;
        }

        /// <summary>Shares the picture at index of the Camera Roll: Pictures, the album, a tap on the picture.</summary>
        private static void SharePicture(Phone phone, MainPage main, int index)
        {
            Tap(main, "PicturesTextBlock");
            Pictures pictures = Shown<Pictures>(phone);
            ListBox albums = Named<ListBox>(pictures, "AlbumImageListBox");
            Until(() => albums.Items.Count == 1, "the album");
            Ui(() => RowElement<FrameworkElement>(albums, 0, "0.album").RaiseTap());
            AlbumPictures album = Shown<AlbumPictures>(phone);
            ListBox rows = Named<ListBox>(album, "AlbumImageListBox");
            // RowItems[1] holding PictureBase + 1 shows that both pictures and their ids are in
            // place before the tap.
            Until(() => rows.Items.Count == 1 && ((XnaSplittedItem)rows.Items[0]).RowItems.Count >= 2
                && ((XnaSplittedItem)rows.Items[0]).RowItems[1].MediaId == PhoneFolder.PictureBase + 1, "the album's pictures with their media ids");
            // The row element named by the index is the picture at that index: 0 is a, 1 is b.
            Ui(() => RowElement<FrameworkElement>(rows, 0, index.ToString()).RaiseTap());
            Shown<SharePicture>(phone);
            // Ids follow folder order, so index 1 gives PictureBase + 1.
            uint id = PhoneFolder.PictureBase + (uint)index;
            Until(() => Renderers.ItemId == id && Renderers.State == (uint)RenderState.PLAYING, "the renderer to show picture " + id);
        }

        private static uint RecentId(MainPage main, string image)
        {
            // The id comes from the element's DataContext, which is the recent item it shows.
            return Ui(() => ((MediaItemBase)Named<FrameworkElement>(main, image).DataContext).MediaId);
        }
    }
}
