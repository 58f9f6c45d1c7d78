/*
 * Lists the slideshows and works in one of two modes chosen by the query string. Opened plainly,
 * tapping a slideshow opens its contents page. Opened with mediaid and mediatype, the app bar is
 * hidden, and tapping a slideshow adds that media item to it through the view model and then goes
 * back. The view model receives the page's load and navigation events, and the context menu
 * deletes slideshows through it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using DlnaApplication.ViewModel.Classes;
using DlnaApplication.Model;


namespace DlnaApplication.View.Pages.Slideshow
{  
    public partial class SlideShowPage:DlnaPhoneApplicationPage
    {
        private SlideShowPageViewModel vm;
        private string mediaType;
        /// <summary>
        /// An empty mediaId means browse mode; Rectangle_Tap tests it with IsNullOrEmpty because
        /// TryGetValue sets it to null when the parameter is missing.
        /// </summary>
        private string mediaId ="";

        public SlideShowPage()
        {
            InitializeComponent();
            vm = new SlideShowPageViewModel(this);

            Loaded += new RoutedEventHandler(SlideShowPage_Loaded);

            sharingIndicator.DataContext = DMR.instance.SharingStatus;
            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).Text = DlnaApplication.L10n.AppResources.NwwpDLNANewAppBarIconText;
        }

        void SlideShowPage_Loaded(object sender, RoutedEventArgs e)
        {
            vm.ViewLoaded();

            // The query string is read on Loaded, so both mode fields hold their values only after
            // the page has loaded.
            if (NavigationContext.QueryString.TryGetValue("mediaid", out mediaId))
            {
                this.ApplicationBar.IsVisible = false;
                if (!NavigationContext.QueryString.TryGetValue("mediatype", out mediaType))
                {
                    // An id without a mediatype cannot be passed to AddToSlideShow, so the page
                    // falls back to browse mode while the app bar stays hidden.
                    mediaId = "";

                }
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            vm.ViewOnNavigatedTo(NavigationContext.QueryString, e);

        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            vm.ViewOnNavigatedFrom(e);
        }

        private void sharingIndicator_Tap(object sender, DlnaApplication.View.Controls.SharingIndicatorEventArgs e)
        {
        }

        #region Application Bar

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/View/Pages/Slideshow/SlideShowInfoPage.xaml", UriKind.Relative));                
        }

        #endregion

        private void Rectangle_Tap(Object sender, System.Windows.Input.GestureEventArgs e)
        {
            Rectangle rect = sender as Rectangle;
            if (rect != null)
            {
                SlideShows show = rect.DataContext as SlideShows;
                if (show != null)
                {
                    if (string.IsNullOrEmpty(mediaId))
                    {
                        NavigationService.Navigate(new Uri("/View/Pages/Slideshow/SlideShowContentsPage.xaml?slideshowId=" + show.SlideShowId, UriKind.Relative));
                    }
                    else
                    {

                        // Both query values are parsed as unsigned integers, and the type number
                        // is cast to MediaType; a non-numeric value makes uint.Parse throw. After
                        // the add, the page returns to wherever it was opened from.
                        vm.AddToSlideShow(show.SlideShowName, uint.Parse(mediaId), (MediaSharing.MediaType)uint.Parse(mediaType), show.SlideShowId);
                        this.NavigationService.GoBack();
                    }

                }
            }

        }

        private void AppBar_StateChanged(object sender, Microsoft.Phone.Shell.ApplicationBarStateChangedEventArgs e)
        {
            ApplicationBar bar = (ApplicationBar)sender;
            // The app bar is fully opaque while its menu is open and half transparent otherwise.
            bar.Opacity = e.IsMenuVisible ? 1 : 0.5;
        }

        private void contextMenuDelete_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Phone.Controls.MenuItem menuItem = sender as Microsoft.Phone.Controls.MenuItem;
            if (menuItem != null)
            {
                SlideShows show = menuItem.DataContext as SlideShows;
                vm.DeleteSlideShow(show.SlideShowId);
            }
        }
    }
}
