/*
 * A page where the user chooses pictures or videos to add to a slideshow. It reads slideshowid
 * from the query string and passes it on unchanged to the chosen picker page. Leaving the page by
 * Back discards the pending media ids collected in AppUtils.SlideShowMediaIds.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Windows.Input;
namespace DlnaApplication.View.Pages.Slideshow
{
    public partial class SlideShowContentChoice : PhoneApplicationPage
    {
        private string slideshowid;
        public SlideShowContentChoice()
        {
            InitializeComponent();
        }


        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Without the parameter, TryGetValue leaves slideshowid null and the page navigates
            // straight back.
            if (!NavigationContext.QueryString.TryGetValue("slideshowid", out slideshowid))
            {
                NavigationService.GoBack();
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Forward navigation to a picker keeps the pending list. Only a Back away from this
            // page clears it.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back
                && Utils.AppUtils.SlideShowMediaIds != null)
                Utils.AppUtils.SlideShowMediaIds.Clear();
        }
        private void tbPictures_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/View/Pages/SlideShow/SlideShowPicturesPivot.xaml?slideshowid=" + slideshowid, UriKind.Relative));
            
        }

        private void tbVideos_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/View/Pages/SlideShow/SlideShowVideoPivot.xaml?slideshowid=" + slideshowid, UriKind.Relative));
        }
    }
}
