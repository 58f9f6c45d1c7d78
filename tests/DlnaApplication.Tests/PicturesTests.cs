using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DlnaApplication.Model;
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
        [Fact]
        public void TapInSecondAlbumSharesSwipeSharesNextAndTurnedPictureGoesRotated()
        {
            string dir = PhoneMaker.Make((phone, folder) =>
            {
                phone.Renderers.Add(new RendererInfo { Udn = "uuid:tv-1", Name = "Kitchen TV" });
                phone.PictureAlbums.Add(new AlbumInfo { Name = "Camera Roll" });
                phone.PictureAlbums[0].Pictures.Add(PhoneMaker.Picture(folder, "a.jpg", 8, 8, 200, new DateTime(2012, 1, 2)));
                phone.PictureAlbums[0].Pictures.Add(PhoneMaker.Picture(folder, "b.jpg", 8, 8, 100, new DateTime(2012, 1, 3)));
                phone.PictureAlbums.Add(new AlbumInfo { Name = "Trip" });
                phone.PictureAlbums[1].Pictures.Add(PhoneMaker.Picture(folder, "c.jpg", 40, 20, 50, new DateTime(2012, 2, 1)));
                phone.PictureAlbums[1].Pictures.Add(PhoneMaker.Picture(folder, "d.jpg", 40, 20, 60, new DateTime(2012, 2, 2)));
                phone.PictureAlbums[1].Pictures.Add(PhoneMaker.Picture(folder, "e.jpg", 40, 20, 70, new DateTime(2012, 2, 3)));
                TurnRight(Path.Combine(folder, "pictures", "e.jpg"));
            });
            Run(dir, typeof(PicturesTests), "ShareFromSecondAlbum");
        }

        public static void ShareFromSecondAlbum()
        {
            Phone phone = Phone.Launch(null);
            MainPage main = Shown<MainPage>(phone);
            Connect(phone, main);

            Tap(main, "PicturesTextBlock");
            Pictures pictures = Shown<Pictures>(phone);
            ListBox albums = Named<ListBox>(pictures, "AlbumImageListBox");
            Until(() => albums.Items.Count == 1 && ((XnaAlbumItem)((XnaSplittedItem)albums.Items[0]).RowItems[1]).AlbumName == "Trip", "both albums in one row");
            Ui(() => RowElement<Image>(albums, 0, "1.album").RaiseTap());

            AlbumPictures album = Shown<AlbumPictures>(phone);
            ListBox rows = Named<ListBox>(album, "AlbumImageListBox");
            Until(() => rows.Items.Count == 1 && ((XnaSplittedItem)rows.Items[0]).RowItems[2].picture != null, "the album's three pictures in a row");
            Ui(() => RowElement<Image>(rows, 0, "0").RaiseTap());

            SharePicture share = Shown<SharePicture>(phone);
            uint first = PhoneFolder.PictureBase + 2;
            Until(() => Renderers.ItemId == first && Renderers.State == 2, "the renderer to show the tapped picture");
            Assert.Equal(MediaType.Photo, Renderers.ItemType);

            Swipe(share);
            Until(() => Renderers.ItemId == first + 1 && Renderers.State == 2, "the renderer to show the next picture");

            Swipe(share);
            Until(() => Renderers.ItemType == MediaType.IntegratedPhoto && Renderers.State == 2, "the renderer to show the turned picture");
            using (SKBitmap shown = SKBitmap.Decode(Renderers.ExternalJpeg))
            {
                Assert.Equal(shown.Width * 2, shown.Height);
            }
            phone.Close();
        }

        private static void Connect(Phone phone, MainPage main)
        {
            Until(() => DMR.Instance().CurrentSSID == "TestNet", "the engine to read the Wi-Fi network");
            Tap(main, "ConnectionTextBlock");
            Settings settings = Shown<Settings>(phone);
            Tap(settings, "ShareContent");
            Device_list list = Shown<Device_list>(phone);
            ListBox devices = Named<ListBox>(list, "DeviceListBox");
            Until(() => devices.Items.Count == 1, "the renderer in the device list");
            TapItem(devices, 0);
            Until(() => DMR.Instance().ConnectionState == DMRConnection.StateType.connected, "the connection");
            Ui(() => phone.App.RootFrame.RaiseBackKeyPress());
            Shown<Settings>(phone);
            Ui(() => phone.App.RootFrame.RaiseBackKeyPress());
            Shown<MainPage>(phone);
        }

        /// <summary>The element named `name` in the item template of the list's row at index.</summary>
        private static T RowElement<T>(ListBox list, int index, string name) where T : FrameworkElement
        {
            FrameworkElement row = (FrameworkElement)((ContentControl)list.ItemContainerGenerator.ContainerFromIndex(index)).Content;
            return (T)row.FindName(name);
        }

        /// <summary>A finger moving right to left over the picture: the next one.</summary>
        private static void Swipe(SharePicture share)
        {
            ManipulationCompletedEventArgs e = new ManipulationCompletedEventArgs();
            e.TotalManipulation.Translation = new Point(-300, 0);
            e.FinalVelocities.LinearVelocity = new Point(-900, 0);
            Ui(() => Named<UIElement>(share, "swipeGrid").RaiseManipulationCompleted(e));
        }

        /// <summary>Marks the JPEG as taken with the phone turned right (EXIF orientation 6).</summary>
        private static void TurnRight(string file)
        {
            byte[] jpeg = File.ReadAllBytes(file);
            byte[] tiff =
            {
                (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0,
                1, 0,
                0x12, 0x01, 3, 0, 1, 0, 0, 0, 6, 0, 0, 0,
                0, 0, 0, 0
            };
            byte[] exif = new byte[] { (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0 }.Concat(tiff).ToArray();
            int length = exif.Length + 2;
            byte[] app1 = new byte[] { 0xFF, 0xE1, (byte)(length >> 8), (byte)length }.Concat(exif).ToArray();
            File.WriteAllBytes(file, jpeg.Take(2).Concat(app1).Concat(jpeg.Skip(2)).ToArray());
        }
    }
}
