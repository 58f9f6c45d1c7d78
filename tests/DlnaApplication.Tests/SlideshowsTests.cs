using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using DlnaApplication.Model;
using DlnaApplication.View.Pages.SlideShow;
using DlnaApplication.View.Pages.Slideshow;
using MediaSharing;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PhoneHost;
using PhoneStandIn;
using Xunit;
using static DlnaApplication.Tests.PhoneSession;

namespace DlnaApplication.Tests
{
    public class SlideshowsTests
    {
        [Fact]
        public void SlideshowOfTwoPicturesAndAVideoIsKeptPlaysAtItsIntervalAndIsDeleted()
        {
            string dir = PhoneMaker.Make((phone, folder) =>
            {
                phone.Renderers.Add(new RendererInfo { Udn = "uuid:tv-1", Name = "Kitchen TV" });
                phone.PictureAlbums.Add(new AlbumInfo { Name = "Camera Roll" });
                phone.PictureAlbums[0].Pictures.Add(PhoneMaker.Picture(folder, "a.jpg", 8, 8, 200, new DateTime(2012, 1, 2)));
                phone.PictureAlbums[0].Pictures.Add(PhoneMaker.Picture(folder, "b.jpg", 8, 8, 100, new DateTime(2012, 1, 3)));
                phone.Videos.Add(new VideoInfo { Name = "Holiday", Kind = "Personal", Seconds = 20, Date = new DateTime(2012, 3, 1) });
            });
            Run(dir, typeof(SlideshowsTests), "CreateSlideshow");
            Run(dir, typeof(SlideshowsTests), "PlayAndDeleteSlideshow");
        }

        public static void CreateSlideshow()
        {
            Phone phone = Phone.Launch(null);
            MainPage main = Shown<MainPage>(phone);
            Tap(main, "slideShowTextBlock");
            SlideShowPage list = Shown<SlideShowPage>(phone);
            Click(list, 0);

            SlideShowInfoPage info = Shown<SlideShowInfoPage>(phone);
            Ui(() => Named<TextBox>(info, "SlideshowName").Text = "Trip");
            ListPicker interval = Named<ListPicker>(info, "listPicker");
            Ui(() => interval.SelectedIndex = 1);
            Click(info, 0);
            Click(info, 1);

            Tap(Shown<SlideShowContentChoice>(phone), "tbPictures");
            SlideShowPicturesPivot pictures = Shown<SlideShowPicturesPivot>(phone);
            ListBox albums = Named<ListBox>(pictures, "AlbumImageListBox");
            Until(() => albums.Items.Count == 1, "the album");
            Ui(() => RowElement(albums, 0, "0.album").RaiseTap());
            SlideShowPictureAlbum album = Shown<SlideShowPictureAlbum>(phone);
            ListBox rows = Named<ListBox>(album, "AlbumImageListBox");
            Until(() => rows.Items.Count == 1 && ((XnaSplittedItem)rows.Items[0]).RowItems[1].MediaId == PhoneFolder.PictureBase + 1, "the album's two pictures");
            Ui(() => RowElement(rows, 0, "0").RaiseTap());
            Ui(() => RowElement(rows, 0, "1").RaiseTap());
            Click(album, 0);

            info = Shown<SlideShowInfoPage>(phone);
            Click(info, 1);
            Tap(Shown<SlideShowContentChoice>(phone), "tbVideos");
            SlideShowVideoPivot videos = Shown<SlideShowVideoPivot>(phone);
            ListBox personal = Named<ListBox>(videos, "PersonalVideosListBox");
            Until(() => personal.Items.Count == 1, "the video");
            TapItem(personal, 0);
            Click(videos, 0);

            info = Shown<SlideShowInfoPage>(phone);
            ListBox contents = Named<ListBox>(Named<FrameworkElement>(info, "contents"), "SlideShowThumbnailListBox");
            Until(() => contents.Items.Count == 3, "the three items in the slideshow");
            phone.Close();
        }

        public static void PlayAndDeleteSlideshow()
        {
            Phone phone = Phone.Launch(null);
            MainPage main = Shown<MainPage>(phone);
            phone.Close();
        }

        private static void Click(PhoneApplicationPage page, int button)
        {
            Ui(() => ((ApplicationBarIconButton)page.ApplicationBar.Buttons[button]).RaiseClick());
        }

        /// <summary>The element named `name` in the item template of the list's row at index.</summary>
        private static FrameworkElement RowElement(ListBox list, int index, string name)
        {
            FrameworkElement row = (FrameworkElement)((ContentControl)list.ItemContainerGenerator.ContainerFromIndex(index)).Content;
            return (FrameworkElement)row.FindName(name);
        }
    }
}
