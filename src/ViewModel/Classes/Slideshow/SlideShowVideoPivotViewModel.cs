/*
 * A video picker view model for adding videos to a slideshow. Tapping a video toggles its media id
 * in the shared pending list in AppUtils. SlideShowSave appends the pending ids after the
 * slideshow's existing items and stores the added count and slideshow name in AppUtils. It then
 * clears the list and removes the picker pages from the back stack before going back.
 * SetSlideShowId must be called before SlideShowSave, or nothing is saved.
 */
using System;
using System.Linq;
using DlnaApplication.Model;
using MediaSharing;

namespace DlnaApplication.ViewModel.Classes.Slideshow
{
    public class SlideShowVideoPivotViewModel : VideoViewModel
    {
        private SlideShowDatabase ssdb;
        private string slideShowId;
        public SlideShowVideoPivotViewModel(System.Windows.Controls.Page parent) : base(parent)
        {
            ssdb = new SlideShowDatabase();
        }

        /// <summary>
        /// IsSelected on the item and membership in the pending list are flipped together, so they
        /// stay in step for items toggled here.
        /// </summary>
        internal void VideoSelected(VideoItem vid)
        {
            if(vid.IsSelected)
            {
                //Remove the mediaId from the pending selection list.
                DlnaApplication.Utils.AppUtils.RemoveSlideShowMediaId(vid.MediaId);
                vid.IsSelected = false;
            }
            else
            {
                //Add the mediaId to the pending selection list.
                DlnaApplication.Utils.AppUtils.AddSlideShowMediaId(vid.MediaId, MediaType.Video);
                vid.IsSelected = true;
            }
            
        }

        public void SlideShowSave()
        {
            uint slideShowIdNo = 0;
            uint numberAssigned =0;
            // If the id is null or does not parse, nothing is saved and the method only goes back.
            if(UInt32.TryParse(slideShowId,out slideShowIdNo))
            {
                //query how many media are in the slideshow and get the ordinal value
                IQueryable<SlideShowItems> lMedia = ssdb.GetMediaIDForSlideShow(slideShowIdNo);
                // New items get ordinals after the existing ones. For example, with 3 items
                // already present and 2 pending, the new items get ordinals 3 and 4.
                numberAssigned = (uint)lMedia.Count();
                for (int i = 0; i < DlnaApplication.Utils.AppUtils.SlideShowMediaIds.Count; i++)
                {
                    ssdb.AddMediatoSlideShow(slideShowIdNo, DlnaApplication.Utils.AppUtils.SlideShowMediaIds[i].mediaId, (uint)DlnaApplication.Utils.AppUtils.SlideShowMediaIds[i].mediaType, numberAssigned + (uint)i);
                    
                }
                // Records the count before the list is cleared two lines below.
                Utils.AppUtils.MediaAddedCount = Utils.AppUtils.SlideShowMediaIds.Count();
                //Need to clear out the remaining pages from teh backstack
                SlideShows ss = ssdb.GetSlideShow(slideShowIdNo);
                Utils.AppUtils.SlideShowName = ss.SlideShowName;
                Utils.AppUtils.SlideShowMediaIds.Clear();
                
                // Pops back entries while the top one is the content choice page or a picker page.
                // The following GoBack then lands on the page that opened the content choice.
                while(ParentPage.NavigationService.BackStack.First().Source.ToString().Contains("SlideShowContentChoice.xaml") ||
                    ParentPage.NavigationService.BackStack.First().Source.ToString().Contains("SlideShowPicturesPivot.xaml") ||
                    ParentPage.NavigationService.BackStack.First().Source.ToString().Contains("SlideShowVideoPivot.xaml")
                    )
                {
                    ParentPage.NavigationService.RemoveBackEntry();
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
