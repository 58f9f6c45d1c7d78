/*
 * Backs the page that lists all saved slideshows. Each navigation to the page and each deletion
 * reload the full list from a new SlideShowDatabase and bind it to AlbumImageListBox.
 * AddToSlideShow appends one media item to a slideshow and records the slideshow name and an added
 * count in AppUtils. Like the info page, it supplies no media library.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using DlnaApplication.Model;
using DlnaApplication.View.Pages.Slideshow;
using DlnaApplication.View.Pages;
using DlnaApplication.Utils;
using System.Collections;
using Microsoft.Phone.Tasks;

namespace DlnaApplication.ViewModel.Classes
{
    public class SlideShowPageViewModel : MediaListViewModel, IDisposable
    {
        private SlideShowPage mainPage
        {
            get
            {
                return (SlideShowPage)ParentPage;
            }
        }
        
        public SlideShowPageViewModel(System.Windows.Controls.Page parent)
            : base(parent)
        {
        }

        public override void ViewOnNavigatedTo(IDictionary<string, string> args, NavigationEventArgs e)
        {
            base.ViewOnNavigatedTo(args, e);

            // Reloading on every navigation lets slideshows created or renamed elsewhere appear
            // when the user returns.
            SlideShowDatabase ssdb = new SlideShowDatabase();
            var ssitems = ssdb.GetAllSlideShows();
            mainPage.AlbumImageListBox.ItemsSource = ssitems;
        }

        public override void ViewOnNavigatedFrom(NavigationEventArgs e)
        {
            base.ViewOnNavigatedFrom(e);

        }

        public override void ViewLoaded()
        {
        }

        protected override MediaLibraryBase ActiveMediaLibrary()
        {
            return null;
        }

        protected override MediaLibraryBase MediaLibrary(MediaLibraryBase.LibType type)
        {
            return null;
        }

        protected override MediaLibraryBase.LibType ActiveMediaLibraryType()
        {
            return MediaLibraryBase.LibType.Mixed;
        }

        protected override void DeHighlightCurrentSharedItem()
        {
            // Hides the border of the renderer's last successfully shared item; GetLastSharedItem
            // ignores its argument.
            MediaItemBase oldSelectedItem = GetLastSharedItem(mydmr.SharingStatus.LastSuccessfullyShared);

            if (oldSelectedItem != null)
            {
                oldSelectedItem.IsBorderVisible = false;
            }
        }

        protected override MediaItemBase GetLastSharedItem(MediaItemBase lastSharedItem)
        {
            return mydmr.SharingStatus.LastSuccessfullyShared;
        }

        /// <summary>
        /// The list is queried again after the delete and rebound, so the list box shows the
        /// database state rather than a locally edited copy.
        /// </summary>
        public void DeleteSlideShow(uint slideshowID)
        {
            SlideShowDatabase ssdb = new SlideShowDatabase();
            ssdb.DeleteSlideShow(slideshowID);

            var ssitems = ssdb.GetAllSlideShows();
            mainPage.AlbumImageListBox.ItemsSource = ssitems;
        }

        /// <summary>
        /// Holds nothing to release, so disposing does no work beyond suppressing finalization.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal void AddToSlideShow(String ssName, uint mediaId, MediaSharing.MediaType type, uint ssid)
        {
            SlideShowDatabase ssdb = new SlideShowDatabase();
            // The media type enum is passed as its numeric value, with a final argument of 0.
            ssdb.AddMediatoSlideShow(ssid, mediaId, (uint) type, 0);
            AppUtils.SlideShowName = ssName;
            // The count is set to 1 on each call, not added to.
            AppUtils.MediaAddedCount = 1;
        }
    }
}
