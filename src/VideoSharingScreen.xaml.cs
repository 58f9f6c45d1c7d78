/*
 * Backs the video sharing page by handing navigation, lifecycle and sharing-control events to a
 * VideoSharingViewModel, which runs the renderer commands and calls SetPlayState back here to
 * update the controls. After a return from adding media to a slideshow, it shows a status-bar
 * banner for three seconds. On the back key it closes the shared popup and drops device-list and
 * settings pages from the head of the back stack.
 */
namespace DlnaApplication
{
    using DlnaApplication.L10n;
    using DlnaApplication.Model;
    using DlnaApplication.View.Controls;
    using DlnaApplication.ViewModel;
    using Microsoft.Phone.Shell;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Windows.Navigation;
    using Microsoft.Phone.Controls;
    using DlnaApplication.Utils;
    using System.Windows.Threading;
    using System.Windows.Resources;
    using System.IO.IsolatedStorage;

	public partial class VideoSharingScreen : DlnaPhoneApplicationPage
	{
		
        /// <summary>
        /// Created in the constructor before any event can arrive, so the handlers below use it
        /// without a null check.
        /// </summary>
        private VideoSharingViewModel vm;
        /// <summary>
        /// Created fresh on each navigation that shows the banner, and stopped by its own first
        /// tick.
        /// </summary>
        private DispatcherTimer timer;
		/// <summary>
		/// Initializes a new instance of the <see cref="VideoSharingScreen"/> class.
		/// </summary>
		public VideoSharingScreen()
		{
            this.InitializeComponent();
            this.vm = new VideoSharingViewModel(this, this.Dispatcher);

            // The controls and the page bind to the view model, but the indicator binds straight
            // to the app-wide sharing status, so it reflects sharing started from other pages too.
            this.sharingControls.DataContext = this.vm;
            this.sharingIndicator.DataContext = DMR.instance.SharingStatus;
            this.DataContext = this.vm;
		}

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The view model does its full setup only on the first visit and after a back-key
            // reset; later visits just resync the renderer state.
            this.vm.ViewOnNavigatedTo(NavigationContext.QueryString, e);
            // A positive count means media was just added to a slideshow; the count and name are
            // cleared below so the banner appears once per addition.
            if (AppUtils.MediaAddedCount > 0)
            {
                // The resource text holds the literal token 'Slideshow_Name', which is replaced
                // with the stored slideshow name.
                this.progressBar.Text = AppResources.NwwpDLNAVideoAddedStatusBarText.Replace("'Slideshow_Name'", AppUtils.SlideShowName);
                this.progressBar.IsVisible = true;
                this.progressBar.IsIndeterminate = false;
                this.enableSysTray();
                this.timer = new DispatcherTimer();
                this.timer.Interval = new TimeSpan(0, 0, 3);
                this.timer.Tick += new EventHandler(timer_Tick);
                this.timer.Start();
                AppUtils.MediaAddedCount = 0;
                AppUtils.SlideShowName = "";
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            this.vm.ViewOnNavigatedFrom(e);
        }

        /// <summary>
        /// Stopping first makes the timer one-shot: the banner and tray are hidden about 3 seconds
        /// after they were shown.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            this.timer.Stop();
            this.progressBar.IsVisible = false;
            this.disableSysTray();
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);

            // The popup is closed whenever it is open, whether or not there is anywhere to go back
            // to.
            int count = this.NavigationService.BackStack.Count();
            if (MainPage.popup.IsOpen)
            {
                MainPage.popup.IsOpen = false;
            }
            if (count >= 1)
            {
                string back = this.NavigationService.BackStack.ElementAt(0).Source.ToString();
            }

            // While the entry at index 0 is the device list or settings page it is removed, so
            // back skips past those pages. With exactly one entry, nothing is pruned.
            if (count > 1)
            {
                while (this.NavigationService.BackStack.ElementAt(0).Source.ToString().Contains("/Device_list.xaml") ||
                       this.NavigationService.BackStack.ElementAt(0).Source.ToString().Contains("/Settings.xaml"))
                {
                    this.NavigationService.RemoveBackEntry();
                }
            }

            // Lets the view model stop its position timers and clear its loaded flag, so the next
            // visit repeats the full setup.
            if (this.vm != null)
            {
                this.vm.BackKeyPressed();
            }
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.vm.ViewLoaded();
        }

        private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
        {
            this.vm.ViewUnloaded();
        }

        /// <summary>
        /// Public entry point for starting a video; the view model drops the request if a renderer
        /// command is still running.
        /// </summary>
        public void Play(VideoItem video)
        {
            this.vm.PlayContent(video);
        }

        /// <summary>
        /// The play button goes to PauseContent, which toggles: it resumes a paused renderer,
        /// replays from idle, or pauses otherwise.
        /// </summary>
        private void sharingControls_PressPlay(object sender, SharingControlsEventArgs e)
        {
            this.vm.PauseContent();

        }

        /// <summary>
        /// Stopping the position timers while the slider is dragged keeps polling from moving the
        /// thumb under the user's finger.
        /// </summary>
        private void sharingControls_SeekStarted(object sender, SharingControlsEventArgs e)
        {
            this.vm.SeekStarted();
        }

        private void sharingControls_PressSeek(object sender, SharingControlsEventArgs e)
        {
            // Commits the seek; Seeking below only previews the position locally.
            this.vm.PressSeek(e.SeekTime); 
        }

        /// <summary>
        /// Called by the view model, which also starts or stops its timers for the same state.
        /// </summary>
        public void SetPlayState(RendererState state)
        {
            this.sharingControls.SetPlayState(state);
        }

        private void sharingControls_Seeking(object sender, SharingControlsEventArgs e)
        {
            // Live preview while dragging: only the elapsed and remaining times change, clamped to
            // the video length.
            this.vm.Seeking(e.SeekTime);
        }
		/// <summary>
		/// Override notification bar color
		/// </summary>
		protected override void OverrideAppNotificationBarColors()
		{
			// This Page has custom color in App Notification Bar set on the Style
			pageSystemTrayOpacity = 0.5;
			base.OverrideAppNotificationBarColors();
		}

        private void AddToSlideshow_Click(object sender, EventArgs e)
        {
            // The view model navigates to the slideshow page, passing the current video's media
            // id.
            this.vm.AddToSlideShow();
        }

        private void AppBar_StateChanged(object sender, ApplicationBarStateChangedEventArgs e)
        {
            // Slightly more obvious status of app bar without greying out the run indicator.
            ((ApplicationBar)sender).Opacity = e.IsMenuVisible ? 1.0 : 0.5;
        }
    }
}
