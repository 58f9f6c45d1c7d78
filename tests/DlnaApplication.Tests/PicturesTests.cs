using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DlnaApplication.Model;
using DlnaApplication.ViewModel.Classes;
using MediaSharing;
using PhoneHost;
using PhoneStandIn;
using SkiaSharp;
using Xunit;
using static DlnaApplication.Tests.PhoneSession;

namespace DlnaApplication.Tests
{
    public class PicturesTests
    {
        /// <summary>
        /// Raw value the scenarios wait for on Renderers.State; the stop check further down uses
        /// the RenderState enum cast to uint instead.
        /// </summary>
        private const uint Playing = 2;

        [Fact]
        public void TapInSecondAlbumSharesSwipeSharesNextAndTurnedPictureGoesRotated()
        {
            // Ids follow album order: Camera Roll's a and b take PictureBase and +1, so Trip's c,
            // d and e take +2, +3 and +4. Trip's pictures are 40 by 20 and differ only in red, so
            // a shown picture can be told apart by its size and colour.
            string dir = PhoneMaker.Make((phone, folder) =>
            {
                phone.Renderers.Add(new RendererInfo { Udn = "uuid:tv-1", Name = "Kitchen TV" });
                phone.PictureAlbums.Add(new AlbumInfo { Name = "Camera Roll" });
                phone.PictureAlbums[0].Pictures.Add(PhoneMaker.Picture(folder, "a.jpg", 8, 8, 200, new DateTime(2012, 1, 2)));
                phone.PictureAlbums[0].Pictures.Add(PhoneMaker.Picture(folder, "b.jpg", 8, 8, 100, new DateTime(2012, 1, 3)));
                phone.PictureAlbums.Add(new AlbumInfo { Name = "Trip" });
                phone.PictureAlbums[1].Pictures.Add(PhoneMaker.Picture(folder, "c.jpg", 40, 20, 30, new DateTime(2012, 2, 1)));
                phone.PictureAlbums[1].Pictures.Add(PhoneMaker.Picture(folder, "d.jpg", 40, 20, 120, new DateTime(2012, 2, 2)));
                phone.PictureAlbums[1].Pictures.Add(PhoneMaker.Picture(folder, "e.jpg", 40, 20, 220, new DateTime(2012, 2, 3)));
                // Only e is marked as turned; once the app turns it upright it should arrive 20
                // wide and 40 high.
                TurnRight(Path.Combine(folder, "pictures", "e.jpg"));
            });
            // The folder is fully written before Run, so the freshly loaded app finds it through
            // PHONE_DIR when it launches.
            Run(dir, typeof(PicturesTests), "ShareFromSecondAlbum");
        }

        public static void ShareFromSecondAlbum()
        {
            Phone phone = Phone.Launch(null);
            MainPage main = Shown<MainPage>(phone);
            // Connects to the folder's only renderer first, so a tap on a picture shares it at
            // once instead of leading to Settings.
            main = ConnectFromMainPage(phone);

            Tap(main, "PicturesTextBlock");
            // Trip is the second album, index 1, which sits at row 0, column 1 of the album grid.
            AlbumPictures album = OpenAlbum(phone, 1, "Trip");
            ListBox rows = Named<ListBox>(album, "AlbumImageListBox");
            // All three pictures sit in one row. Waiting for the third one's id as well keeps the
            // tap from landing before the ids are set.
            Until(() => rows.Items.Count == 1 && ((XnaSplittedItem)rows.Items[0]).RowItems[2].picture != null
                && ((XnaSplittedItem)rows.Items[0]).RowItems[2].MediaId == PhoneFolder.PictureBase + 4, "the album's three pictures in a row, with their media ids");
            // Element "0" is the first picture of the row, c, whose id is PictureBase + 2.
            Ui(() => RowElement<Image>(rows, 0, "0").RaiseTap());

            SharePicture share = Shown<SharePicture>(phone);
            uint first = PhoneFolder.PictureBase + 2;
            Until(() => Renderers.ItemId == first && Renderers.State == Playing, "the renderer to show the tapped picture");
            Assert.Equal(MediaType.Photo, Renderers.ItemType);

            // Direction -1 moves the finger left, which brings the next picture, d.
            Swipe(share, -1);
            Until(() => Renderers.ItemId == first + 1 && Renderers.State == Playing, "the renderer to show the next picture");

            // The next picture was taken with the phone turned right: the app turns it upright and sends the JPEG
            Swipe(share, -1);
            // The turned picture is expected as an IntegratedPhoto with its bytes in ExternalJpeg,
            // so it is recognised by type rather than by id.
            Until(() => Renderers.ItemType == MediaType.IntegratedPhoto && Renderers.State == Playing, "the renderer to show the turned picture");
            using (SKBitmap shown = SKBitmap.Decode(Renderers.ExternalJpeg))
            {
                // e was 40 by 20; upright it is 20 by 40, so its height is twice its width.
                Assert.Equal(shown.Width * 2, shown.Height);
                // e was filled with red 220. JPEG encoding shifts colours a little, so the centre
                // pixel is checked against a range rather than an exact value.
                Assert.InRange(shown.GetPixel(shown.Width / 2, shown.Height / 2).Red, 200, 240);
            }

            // Direction 1 goes back to d, which is expected again by id as a plain photo.
            Swipe(share, 1);
            Until(() => Renderers.ItemId == first + 1 && Renderers.ItemType == MediaType.Photo, "the renderer to show the previous picture");

            // The sharing switch flicked quicker than the renderer answers: the last position counts
            NewImageSharingViewModel vm = Ui(() => (NewImageSharingViewModel)share.DataContext);
            // All three sets run in one dispatcher turn, so the renderer gets no time between
            // them; the final position, off, must stop it.
            OneTurn(() => { vm.AllowSharing = false; vm.AllowSharing = true; vm.AllowSharing = false; }, "sharing off, on and off");
            Until(() => Renderers.State == (uint)RenderState.STOPPED, "the renderer stopped");
            // The reverse sequence ends on, so d must be shown again.
            OneTurn(() => { vm.AllowSharing = true; vm.AllowSharing = false; vm.AllowSharing = true; }, "sharing on, off and on");
            Until(() => Renderers.State == Playing && Renderers.ItemId == first + 1, "the renderer to show the picture again");
            phone.Close();
        }

        [Fact]
        public void NotConnectedTapLeadsToSettingsAndBackToTheShare()
        {
            string dir = PhoneMaker.Make((phone, folder) =>
            {
                phone.Renderers.Add(new RendererInfo { Udn = "uuid:tv-1", Name = "Kitchen TV" });
                phone.PictureAlbums.Add(new AlbumInfo { Name = "Camera Roll" });
                phone.PictureAlbums[0].Pictures.Add(PhoneMaker.Picture(folder, "a.jpg", 8, 8, 200, new DateTime(2012, 1, 2)));
                phone.PictureAlbums[0].Pictures.Add(PhoneMaker.Picture(folder, "b.jpg", 8, 8, 100, new DateTime(2012, 1, 3)));
            });
            Run(dir, typeof(PicturesTests), "ShareWithoutConnection");
        }

        public static void ShareWithoutConnection()
        {
            Phone phone = Phone.Launch(null);
            MainPage main = Shown<MainPage>(phone);
            // Waits for the network name that PhoneMaker.Make writes into phone.json, so the
            // engine is up before any tap.
            Until(() => DMR.Instance().CurrentSSID == "TestNet", "the engine to read the Wi-Fi network");
            Tap(main, "PicturesTextBlock");
            AlbumPictures album = OpenAlbum(phone, 0, "Camera Roll");
            ListBox rows = Named<ListBox>(album, "AlbumImageListBox");
            Until(() => rows.Items.Count == 1 && ((XnaSplittedItem)rows.Items[0]).RowItems[1].picture != null, "the album's pictures");

            // A tap on a picture, then back before a double tap could follow: the album left does nothing
            List<Exception> crashes = new List<Exception>();
            // Collects exceptions that reach the app's handler, so a crash from the abandoned tap
            // fails the assertion below with its messages.
            Ui(() => phone.App.UnhandledException += (s, e) => crashes.Add(e.ExceptionObject));
            Ui(() => RowElement<Image>(rows, 0, "0").RaiseTap());
            // Back comes right after the tap, in a separate dispatcher call, so the album page is
            // left before any double tap could follow.
            Ui(() => phone.App.RootFrame.RaiseBackKeyPress());
            // Gives any delayed work on the album page that was left time to run and throw.
            Thread.Sleep(1000);
            // The joined list must be empty; any crash appears in the failure message.
            Assert.Equal("", Ui(() => string.Join(" | ", crashes)));
            rows = Named<ListBox>(OpenAlbum(phone, 0, "Camera Roll"), "AlbumImageListBox");
            Until(() => rows.Items.Count == 1 && ((XnaSplittedItem)rows.Items[0]).RowItems[1].picture != null
                && ((XnaSplittedItem)rows.Items[0]).RowItems[1].MediaId == PhoneFolder.PictureBase + 1, "the album's pictures again, with their media ids");
            // Element "1" is b, with id PictureBase + 1. Without a connection this tap leads to
            // Settings instead of sharing.
            Ui(() => RowElement<Image>(rows, 0, "1").RaiseTap());

            // Picking the renderer connects and returns to the share of b without a second tap.
            PickRenderer(phone);
            Shown<SharePicture>(phone);
            Until(() => Renderers.ItemId == PhoneFolder.PictureBase + 1 && Renderers.State == Playing, "the renderer to show the tapped picture");
            phone.Close();
        }

        [Fact]
        public void FavoritesRefreshAskedWhileTheyLoadRunsAfterTheStoppedLoad()
        {
            // No renderer is needed, since only the favorites library is exercised.
            string dir = PhoneMaker.Make((phone, folder) =>
            {
                phone.PictureAlbums.Add(new AlbumInfo { Name = "Camera Roll" });
                for (int i = 0; i < 3; i++)
                {
                    // Three pictures named 0.jpg to 2.jpg, all marked favorite, so a complete load
                    // counts 3.
                    phone.PictureAlbums[0].Pictures.Add(PhoneMaker.Picture(folder, i + ".jpg", 8, 8, 200, new DateTime(2012, 1, 2 + i)));
                    phone.PictureAlbums[0].Pictures[i].Favorite = true;
                }
            });
            Run(dir, typeof(PicturesTests), "RefreshFavoritesWhileLoading");
        }

        public static void RefreshFavoritesWhileLoading()
        {
            Phone phone = Phone.Launch(null);
            Shown<MainPage>(phone);
            Until(() => DMR.Instance().CurrentSSID == "TestNet", "the engine to read the Wi-Fi network");
            // the favorites library as the Pictures page drives it: its load starts, then a refresh stops the running work and asks for its own
            XnaFavorateLibrary favorites = new XnaFavorateLibrary();
            // Both calls run in one dispatcher turn, so the refresh arrives while the first load
            // is still running.
            Ui(() =>
            {
                favorites.InitializeLibraryCollection();
                favorites.RefreshLibraryCollection();
            });
            // A count of 3 shows that the refresh's own load ran to the end after the stopped one.
            Until(() => favorites.Count == 3, "the three favorites after the refresh");
            phone.Close();
        }

        /// <summary>On the Settings page: opens the device list and taps its only renderer.</summary>
        private static void PickRenderer(Phone phone)
        {
            Settings settings = Shown<Settings>(phone);
            Tap(settings, "ShareContent");
            Device_list list = Shown<Device_list>(phone);
            ListBox devices = Named<ListBox>(list, "DeviceListBox");
            // Waits for the folder's single renderer to be listed before tapping row 0.
            Until(() => devices.Items.Count == 1, "the renderer in the device list");
            TapItem(devices, 0);
        }

        /// <summary>On the Pictures page's albums: taps the album at index (two albums a row) and returns its page.</summary>
        private static AlbumPictures OpenAlbum(Phone phone, int index, string name)
        {
            Pictures pictures = Shown<Pictures>(phone);
            ListBox albums = Named<ListBox>(pictures, "AlbumImageListBox");
            // Two albums to a row: index 1 is row 0, column 1, whose image is named "1.album". The
            // name check makes sure the right album is at that spot.
            Until(() => albums.Items.Count > index / 2 && ((XnaAlbumItem)((XnaSplittedItem)albums.Items[index / 2]).RowItems[index % 2]).AlbumName == name, "the album " + name);
            Ui(() => RowElement<Image>(albums, index / 2, (index % 2) + ".album").RaiseTap());
            return Shown<AlbumPictures>(phone);
        }

        /// <summary>A finger moving over the picture: to the left (-1) brings the next one, to the right (1) the previous one.</summary>
        private static void Swipe(SharePicture share, int direction)
        {
            ManipulationCompletedEventArgs e = new ManipulationCompletedEventArgs();
            // Travel of 300 and speed of 900 are both signed by the direction; for example, -1
            // gives (-300, 0) and (-900, 0).
            e.TotalManipulation.Translation = new Point(300 * direction, 0);
            e.FinalVelocities.LinearVelocity = new Point(900 * direction, 0);
            Ui(() => Named<UIElement>(share, "swipeGrid").RaiseManipulationCompleted(e));
        }

        /// <summary>Marks the JPEG as taken with the phone turned right (EXIF orientation 6).</summary>
        private static void TurnRight(string file)
        {
            byte[] jpeg = File.ReadAllBytes(file);
            byte[] exif =
            {
                (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0,
                (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0,
                1, 0,
                0x12, 0x01, 3, 0, 1, 0, 0, 0, 6, 0, 0, 0,
                0, 0, 0, 0
            };
            // The segment length counts its own two bytes as well as the payload, and it is
            // written high byte first.
            int length = exif.Length + 2;
            byte[] app1 = new byte[] { 0xFF, 0xE1, (byte)(length >> 8), (byte)length }.Concat(exif).ToArray();
            // Keeps the first two bytes, the JPEG start-of-image marker, and puts the new APP1
            // segment right after them.
            File.WriteAllBytes(file, jpeg.Take(2).Concat(app1).Concat(jpeg.Skip(2)).ToArray());
        }
    }
}
