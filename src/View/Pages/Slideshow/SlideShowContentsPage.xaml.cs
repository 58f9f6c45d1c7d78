/*
 * Code-behind for the page listing a slide show's contents. It builds its view model with itself
 * as parent, binds the sharing indicator to the renderer's sharing status, and forwards page
 * events to the view model. The edit button opens the info page for the same slide show id.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using DlnaApplication.ViewModel.Classes;
using DlnaApplication.View.Controls.Slideshow;
using System.Net.Sockets;
using DlnaApplication.View.Controls;
using DlnaApplication.Model;

namespace DlnaApplication.View.Pages.Slideshow
{
    public partial class SlideShowContentsPage : DlnaPhoneApplicationPage, IDisposable
    {
        private readonly SlideShowContentsViewModel _vm;

        public SlideShowContentsPage()
        {
            InitializeComponent();
            _vm = new SlideShowContentsViewModel(this);
            this.sharingIndicator.DataContext = DMR.instance.SharingStatus;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The view model is released only on an explicit dispose, after the base class has
            // run.
            if (disposing)
            {
                if (_vm != null)
                {
                    _vm.Dispose();
                }
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Only a fresh navigation hands the query string to the view model; coming back by
            // back or forward navigation just refreshes the contents control.
            if (e.NavigationMode == NavigationMode.New)
            {
                _vm.ViewOnNavigatedTo(NavigationContext.QueryString, e);
            }
            else
            {
                this.contents.RefreshUI();
            }
        }

        private void SharingIndicatorTap(object sender, SharingIndicatorEventArgs e)
        {
            _vm.LaunchNowPlaying();
        }

        /// <summary>
        /// Button texts are set by index, so play and edit must stay first and second in the
        /// application bar.
        /// </summary>
        private void PageLoaded(object sender, RoutedEventArgs e)
        {
            (ApplicationBar.Buttons[0] as ApplicationBarIconButton).Text = L10n.AppResources.NwwpDLNAPlayAppBarIconText;
            (ApplicationBar.Buttons[1] as ApplicationBarIconButton).Text = L10n.AppResources.NwwpDLNAEditAppBarIconText;

            _vm.ViewLoaded();
        }

        // --------------------------------------------------------------------
        // Event Handlers
        // --------------------------------------------------------------------

        private void EditSlideShowClick(object sender, EventArgs e)
        {
                // Same path as AppUtils.SlideShowInfoUri, with the view model's id appended as the
                // slideshowId query value.
                this.NavigationService.Navigate(new Uri("/View/Pages/Slideshow/SlideShowInfoPage.xaml?slideshowId=" + _vm.Id, UriKind.Relative));
        }

        private void PlaySlideShowClick(object sender, EventArgs e)
        {
            _vm.PlaySlideShow();
        }
    }
}
