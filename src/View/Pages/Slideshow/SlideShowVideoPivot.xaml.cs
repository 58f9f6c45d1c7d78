/*
 * Lets the user choose videos for a slideshow. The page builds a SlideShowVideoPivotViewModel and
 * uses it as its DataContext. It forwards load and navigation events to the view model, and passes
 * each tapped VideoItem and each press of the save button to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.ComponentModel;
using Microsoft.Phone.Controls;
using DlnaApplication.Model;
using DlnaApplication.ViewModel.Classes.Slideshow;
using Microsoft.Phone.Shell;

namespace DlnaApplication.View.Pages.SlideShow
{
    public partial class SlideShowVideoPivot : PhoneApplicationPage
    {
        private SlideShowVideoPivotViewModel vm;
        private string slideshowid;

        public SlideShowVideoPivot()
        {
            InitializeComponent();

            vm = new SlideShowVideoPivotViewModel(this);

            sharingIndicator.DataContext = DMR.instance.SharingStatus;

            DataContext = vm;

            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).Text = DlnaApplication.L10n.AppResources.NwwpDLNASaveAppBarIconText;
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            vm.ViewLoaded();
        }

        /// <summary>
        /// Unlike OnNavigatedFrom, this override does not call the base implementation.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            vm.ViewOnNavigatedTo(NavigationContext.QueryString, e);

            // When slideshowid is absent, TryGetValue leaves the field null and a back navigation
            // is requested; execution continues, so SetSlideShowId receives null.
            if (!NavigationContext.QueryString.TryGetValue("slideshowid", out slideshowid))
            {
                NavigationService.GoBack();
            }

            vm.SetSlideShowId(slideshowid);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            vm.ViewOnNavigatedFrom(e);
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
        }

        private void   gridItem_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Grid grid = (Grid)sender;
            // Both casts are unchecked: the sender must be a Grid whose DataContext is a
            // VideoItem, or an InvalidCastException escapes the handler.
            VideoItem item = (VideoItem)grid.DataContext;

            vm.VideoSelected(item);
        }

        private void sharingIndicator_Tap(object sender, Controls.SharingIndicatorEventArgs e)
        {
            vm.LaunchNowPlaying();
        }

        #region Application Bar

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            vm.SlideShowSave();
        }
        #endregion

    }
}
