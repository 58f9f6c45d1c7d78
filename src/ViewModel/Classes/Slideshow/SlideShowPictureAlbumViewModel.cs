/*
 * Reuses the album browser as a slide-show picker, where tapping a picture toggles it in the app's
 * pending selection instead of playing it. SlideShowSave writes that selection to the slide-show
 * database after the show's existing items. It then clears the selection and navigates back past
 * the picker pages.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DlnaApplication.Model;
using DlnaApplication.Utils;
using System.Windows.Navigation;

namespace DlnaApplication.ViewModel.Classes.Slideshow
{
    public class SlideShowPictureAlbumViewModel : AlbumPicturesViewModel2
    {
        SlideShowDatabase ssdb;
        string slideShowId ;
        
        public SlideShowPictureAlbumViewModel(Page parent)
            : base(parent)
        {
            ssdb = new SlideShowDatabase();
        }
        /// <summary>
        /// A second tap on a selected image removes it again, which keeps the pending list and the
        /// IsSelected flag in step.
        /// </summary>
        internal override void ImageSelected(XnaImageItem image)
        {
            if (image.IsSelected == false)
            {
                AppUtils.AddSlideShowMediaId(image.MediaId,MediaSharing.MediaType.Photo);
                image.IsSelected = true;
            }
            else
            {
                AppUtils.RemoveSlideShowMediaId(image.MediaId);
                image.IsSelected = false;
            }
        }

        public void SlideShowSave()
        {
           
            uint slide_Show_Id;
            uint MediaCount = 0;
            // When the stored id does not parse, nothing is saved and only the final GoBack runs.
            if (uint.TryParse(slideShowId, out slide_Show_Id))
            {

            IQueryable<SlideShowItems> items = ssdb.GetMediaIDForSlideShow(slide_Show_Id);
            // The existing item count is the ordinal offset: with 3 items already in the show, new
            // picks get positions 3, 4 and 5 in selection order.
            MediaCount = (uint)items.Count();
            for (int i = 0; i < AppUtils.SlideShowMediaIds.Count; i++)
            {
                ssdb.AddMediatoSlideShow(slide_Show_Id, AppUtils.SlideShowMediaIds[i].mediaId, (uint)AppUtils.SlideShowMediaIds[i].mediaType,MediaCount+(uint) i);

            }
            AppUtils.MediaAddedCount = AppUtils.SlideShowMediaIds.Count();
            SlideShows slideshow = ssdb.GetSlideShow(slide_Show_Id);
            AppUtils.SlideShowName = slideshow.SlideShowName;
            AppUtils.SlideShowMediaIds.Clear();

            //Removing the Photo picker and Video Picker from back stack
            while (parentPage.NavigationService.BackStack.First().Source.ToString().Contains("SlideShowContentChoice.xaml") ||
                                (parentPage.NavigationService.BackStack.First().Source.ToString().Contains("SlideShowPicturesPivot.xaml")) ||
                                    (parentPage.NavigationService.BackStack.First().Source.ToString().Contains("SlideShowVideoPivot.xaml"))                            
                                )
                {
                    // The first back-stack entry is checked again after each removal, so several
                    // picker pages in a row are all dropped.
                    parentPage.NavigationService.RemoveBackEntry();
                }
            }
            ParentPage.NavigationService.GoBack();

        }

        /// <summary>
        /// Must be called before SlideShowSave; the id is kept as a string and parsed only when
        /// saving.
        /// </summary>
        internal void SetSlideShowId(string slideshowid)
        {
            slideShowId = slideshowid;
        }
    }

}
