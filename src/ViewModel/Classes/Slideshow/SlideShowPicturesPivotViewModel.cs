/*
 * Lets the user pick pictures for a slideshow, reusing the picture libraries of its base class.
 * Each tap toggles the item's media id in AppUtils.SlideShowMediaIds and its selection mark.
 * Albums open with the slideshow id in the page query. Save appends the pending ids to the
 * database after the ones already stored, clears the pending list, removes the picker pages from
 * the back stack and goes back.
 */
using System;
using System.Linq;
using System.Windows;
using DlnaApplication.Model;
using DlnaApplication.Utils;
using DlnaApplication.View.Pages;
using DlnaApplication.View.Pages.SlideShow;

namespace DlnaApplication.ViewModel.Classes.Slideshow
{
    public class SlideShowPicturesPivotViewModel : PicturesViewModel
    {
        SlideShowPicturesPivot slideShowPicturesPivot;
        SlideShowDatabase ssdb;
        string slideShowId;

        public SlideShowPicturesPivotViewModel(SlideShowPicturesPivot slideShowPicturesPivot)
            : base(slideShowPicturesPivot)
        {
            this.slideShowPicturesPivot = slideShowPicturesPivot;

            ssdb = new SlideShowDatabase();
        }

        /// <summary>
        /// IsSelected decides the direction: a selected item has its id removed, and any other item
        /// is added as a photo.
        /// </summary>
        public void SlideShowAdd(XnaImageItem item)
        {
            if (item.IsSelected)
            {
                AppUtils.RemoveSlideShowMediaId(item.MediaId);

                item.IsSelected = false;
            }
            else
            {
                AppUtils.AddSlideShowMediaId(item.MediaId, MediaSharing.MediaType.Photo);

                item.IsSelected = true;
            }
        }

        public void OpenAlbum(MediaItemBase clicked)
        {
            playingAlbumLibrary.Clear();
            playingAlbumLibrary.Add(clicked);

            // slideShowId is appended as set by SetSlideShowId; if it was never set, the query
            // value is empty.
            ParentPage.NavigationService.Navigate(new Uri("/View/Pages/Slideshow/SlideShowPictureAlbum.xaml?slideshowid=" + slideShowId, UriKind.Relative));
        }

        public void SlideShowSave()
        {
            uint id;
            uint count = 0;

            // A non-numeric id skips saving, but the page still navigates back below.
            if (uint.TryParse(slideShowId, out id))
            {
                System.Linq.IQueryable<SlideShowItems> ids = ssdb.GetMediaIDForSlideShow(id);
                count = (uint)ids.Count();

                for (int i = 0; i < AppUtils.SlideShowMediaIds.Count; i++)
                {
                    // Positions continue after the existing entries; with 3 stored and 2 pending,
                    // the new items get positions 3 and 4.
                    ssdb.AddMediatoSlideShow(id, AppUtils.SlideShowMediaIds[i].mediaId, (uint)AppUtils.SlideShowMediaIds[i].mediaType, (uint)((count) + i));
                }

                AppUtils.MediaAddedCount = AppUtils.SlideShowMediaIds.Count();

                SlideShows sls = ssdb.GetSlideShow(id);

                AppUtils.SlideShowName = sls.SlideShowName;

                // Pending ids are cleared only after they are written and counted into
                // MediaAddedCount.
                AppUtils.SlideShowMediaIds.Clear();

                // Removes consecutive picker pages from the top of the back stack, so GoBack lands
                // on the page that opened the picker.
                while (parentPage.NavigationService.BackStack.First().Source.ToString().Contains("SlideShowContentChoice.xaml") || parentPage.NavigationService.BackStack.First().Source.ToString().Contains("SlideShowPicturesPivot.xaml") || parentPage.NavigationService.BackStack.First().Source.ToString().Contains("SlideShowVideoPivot.xaml"))
                {
                    System.Diagnostics.Debug.WriteLine("Clearing journal = ");
                    System.Diagnostics.Debug.WriteLine(parentPage.NavigationService.BackStack.First().Source.ToString());
                    parentPage.NavigationService.RemoveBackEntry();
                }
            }

            ParentPage.NavigationService.GoBack();
        }

        internal void SetSlideShowId(string slideshowid)
        {
            slideShowId = slideshowid;
        }
    }
}
