/*
 * Drives the slideshow feature end to end across two starts of the app on one prepared phone
 * folder. The first start builds a slideshow named Trip from two pictures and a video at the
 * five-second interval. The second start adds a shared picture to it, plays it on the renderer and
 * deletes it. The second start finds the slideshow only because both runs use the same folder, so
 * the order of the two Run calls matters. The private helpers raise taps on list rows and clicks
 * on application bar buttons.
 */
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
            // One renderer, one album with a.jpg and b.jpg, and one personal video; the assertions
            // below expect the pictures as PictureBase and PictureBase + 1 and the video as
            // VideoBase.
            string dir = PhoneMaker.Make((phone, folder) =>
            {
                phone.Renderers.Add(new RendererInfo { Udn = "uuid:tv-1", Name = "Kitchen TV" });
                phone.PictureAlbums.Add(new AlbumInfo { Name = "Camera Roll" });
                phone.PictureAlbums[0].Pictures.Add(PhoneMaker.Picture(folder, "a.jpg", 8, 8, 200, new DateTime(2012, 1, 2)));
                phone.PictureAlbums[0].Pictures.Add(PhoneMaker.Picture(folder, "b.jpg", 8, 8, 100, new DateTime(2012, 1, 3)));
                phone.Videos.Add(new VideoInfo { Name = "Holiday", Kind = "Personal", Seconds = 20, Date = new DateTime(2012, 3, 1) });
            });
            // CreateSlideshow must run first, because PlayAndDeleteSlideshow expects the slideshow
            // it stored in this folder.
            Run(dir, typeof(SlideshowsTests), "CreateSlideshow");
            Run(dir, typeof(SlideshowsTests), "PlayAndDeleteSlideshow");
        }

        public static void CreateSlideshow()
        {
            Phone phone = Phone.Launch(null);
            MainPage main = Shown<MainPage>(phone);
            Tap(main, "slideShowTextBlock");
            SlideShowPage list = Shown<SlideShowPage>(phone);
            // Button 0 on the list page leads to the info page for a new slideshow.
            Click(list, 0);

            SlideShowInfoPage info = Shown<SlideShowInfoPage>(phone);
            Ui(() => Named<TextBox>(info, "SlideshowName").Text = "Trip");
            ListPicker interval = Named<ListPicker>(info, "listPicker");
            // Index 1 of the interval picker is the five-second timeout, which is checked against
            // SlideShowTimeout at the end.
            Ui(() => interval.SelectedIndex = 1);
            Click(info, 0);
            // Button 1 opens the content choice page; it is pressed again below to add the video.
            Click(info, 1);

            Tap(Shown<SlideShowContentChoice>(phone), "tbPictures");
            SlideShowPicturesPivot pictures = Shown<SlideShowPicturesPivot>(phone);
            ListBox albums = Named<ListBox>(pictures, "AlbumImageListBox");
            Until(() => albums.Items.Count == 1, "the album");
            Ui(() => RowElement<FrameworkElement>(albums, 0, "0.album").RaiseTap());
            SlideShowPictureAlbum album = Shown<SlideShowPictureAlbum>(phone);
            ListBox rows = Named<ListBox>(album, "AlbumImageListBox");
            // Both pictures sit in one split row, so the wait holds until the row's second cell
            // carries PictureBase + 1; the taps below address cells "0" and "1" of that row.
            Until(() => rows.Items.Count == 1 && ((XnaSplittedItem)rows.Items[0]).RowItems[1].MediaId == PhoneFolder.PictureBase + 1, "the album's two pictures");
            Ui(() => RowElement<FrameworkElement>(rows, 0, "0").RaiseTap());
            Ui(() => RowElement<FrameworkElement>(rows, 0, "1").RaiseTap());
            // Button 0 on the album page returns to the info page with both tapped pictures
            // chosen.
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
            // Items come in the order they were chosen: the two pictures, then the video.
            Assert.Equal(new uint[] { PhoneFolder.PictureBase, PhoneFolder.PictureBase + 1, PhoneFolder.VideoBase },
                Ui(() => contents.Items.Cast<MediaItemBase>().Select(i => i.MediaId).ToArray()));
            // After Back the list holds the new slideshow, and Single fails if there is not
            // exactly one.
            Ui(() => phone.App.RootFrame.RaiseBackKeyPress());
            list = Shown<SlideShowPage>(phone);
            SlideShows show = Ui(() => Named<ListBox>(list, "AlbumImageListBox").Items.Cast<SlideShows>().Single());
            Assert.Equal("Trip", show.SlideShowName);
            Assert.Equal((uint)SlideShowDatabase.Timeout.FiveSecond, show.SlideShowTimeout);
            phone.Close();
        }

        public static void PlayAndDeleteSlideshow()
        {
            Phone phone = Phone.Launch(null);
            MainPage main = Shown<MainPage>(phone);
            main = ConnectFromMainPage(phone);

            // A shared picture goes to the slideshow kept from the last start
            Tap(main, "PicturesTextBlock");
            ListBox albums = Named<ListBox>(Shown<Pictures>(phone), "AlbumImageListBox");
            Until(() => albums.Items.Count == 1, "the album");
            Ui(() => RowElement<FrameworkElement>(albums, 0, "0.album").RaiseTap());
            ListBox rows = Named<ListBox>(Shown<AlbumPictures>(phone), "AlbumImageListBox");
            Until(() => rows.Items.Count == 1 && ((XnaSplittedItem)rows.Items[0]).RowItems[1].MediaId == PhoneFolder.PictureBase + 1, "the album's two pictures");
            Ui(() => RowElement<FrameworkElement>(rows, 0, "1").RaiseTap());
            SharePicture share = Shown<SharePicture>(phone);
            // The share page sends the tapped picture to the renderer; the menu is used only once
            // the renderer shows it.
            Until(() => Renderers.ItemId == PhoneFolder.PictureBase + 1, "the shared picture on the renderer");
            Ui(() => share.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>().Single(m => m.Text == "add to slideshow").RaiseClick());
            SlideShowPage list = Shown<SlideShowPage>(phone);
            ListBox shows = Named<ListBox>(list, "AlbumImageListBox");
            Until(() => shows.Items.Count == 1, "the slideshow kept from the last start");
            Assert.Equal("Trip", Ui(() => ((SlideShows)shows.Items[0]).SlideShowName));
            // Tapping the row's rectangle picks Trip as the target and returns to the share page,
            // whose progress indicator reports the addition.
            Ui(() => RowRectangle(shows, 0).RaiseTap());
            Until(() => phone.App.RootFrame.Content == share, "the shared picture again");
            Assert.Equal("Picture added to Trip", Ui(() => SystemTray.GetProgressIndicator(share).Text));
            // Three Backs leave the share, album and albums pages, returning to the main page.
            Ui(() => phone.App.RootFrame.RaiseBackKeyPress());
            Ui(() => phone.App.RootFrame.RaiseBackKeyPress());
            Ui(() => phone.App.RootFrame.RaiseBackKeyPress());

            // The slideshows' own list: open it, play it
            main = Shown<MainPage>(phone);
            Tap(main, "slideShowTextBlock");
            list = Shown<SlideShowPage>(phone);
            shows = Named<ListBox>(list, "AlbumImageListBox");
            Until(() => shows.Items.Count == 1, "the slideshow");
            Ui(() => RowRectangle(shows, 0).RaiseTap());

            SlideShowContentsPage page = Shown<SlideShowContentsPage>(phone);
            ListBox contents = Named<ListBox>(Named<FrameworkElement>(page, "contents"), "SlideShowThumbnailListBox");
            // Four items: the three from the first run plus the shared picture, appended last at
            // index 3.
            Until(() => contents.Items.Count == 4, "the slideshow's four items");
            Assert.Equal(PhoneFolder.PictureBase + 1, Ui(() => ((MediaItemBase)contents.Items[3]).MediaId));
            // Button 0 starts playback; the first item goes out as a photo, and the wait for
            // PictureBase + 1 passes only once the interval moves the show on.
            Click(page, 0);
            Until(() => Renderers.ItemId == PhoneFolder.PictureBase && Renderers.State == (uint)RenderState.PLAYING, "the first picture on the renderer");
            Assert.Equal(MediaType.Photo, Renderers.ItemType);
            Until(() => Renderers.ItemId == PhoneFolder.PictureBase + 1 && Renderers.State == (uint)RenderState.PLAYING, "the next picture after the interval");

            Ui(() => phone.App.RootFrame.RaiseBackKeyPress());
            list = Shown<SlideShowPage>(phone);
            // Item 0 of the row rectangle's context menu deletes the slideshow.
            Ui(() => ((MenuItem)ContextMenuService.GetContextMenu(RowRectangle(shows, 0)).Items[0]).RaiseClick());
            Until(() => shows.Items.Count == 0, "the slideshow gone from the list");
            // A fresh database connection shows that the deletion removed both the slideshow and
            // its item rows.
            using (SlideShowDatabase db = new SlideShowDatabase())
            {
                Assert.Empty(db.GetAllSlideShows());
                Assert.Empty(db.slideshowItems);
            }
            phone.Close();
        }

        /// <summary>The rectangle over a row of the slideshow list: it takes the row's taps and holds its context menu.</summary>
        private static Rectangle RowRectangle(ListBox list, int index)
        {
            // The item container's content is the row panel; Single throws if the row template has
            // no rectangle or more than one.
            Panel row = (Panel)((ContentControl)list.ItemContainerGenerator.ContainerFromIndex(index)).Content;
            return row.Children.OfType<Rectangle>().Single();
        }

        /// <summary>
        /// Raises the click of the application bar icon button at the given index, run through Ui.
        /// </summary>
        private static void Click(PhoneApplicationPage page, int button)
        {
            Ui(() => ((ApplicationBarIconButton)page.ApplicationBar.Buttons[button]).RaiseClick());
        }
    }
}
