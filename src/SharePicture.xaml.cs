/*
 * Drives a swipeable image viewer made of three grids. Drag gestures move all three grids
 * together, and a completion storyboard either advances or snaps them back. After an advance, the
 * grid references rotate and the view model is told which way the image moved. On arrival, a
 * status text about media added to a slideshow appears for three seconds. A forward navigation
 * releases bindings and sets a flag, so the next Unloaded drops the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Media;
using System.ComponentModel;
using DlnaApplication.Model;
using DlnaApplication.Utils;
using DlnaApplication.L10n;
using DlnaApplication.ViewModel.Classes;
using DlnaApplication.View.Controls;

namespace DlnaApplication
{
    public partial class SharePicture : DlnaPhoneApplicationPage
	{
        private NewImageSharingViewModel model;

        // to keep track of the animating grids.    
        Grid middle;
        /// <summary>
        /// left, middle and right are reassigned after each completed swipe. At rest, middle sits
        /// at TranslateX 0, left at -480 and right at 480.
        /// </summary>
        Grid left;
        Grid right;

        /// <summary>
        /// A new timer is created on each arrival while AppUtils.MediaAddedCount is positive.
        /// </summary>
        System.Windows.Threading.DispatcherTimer timer;

        /// <summary>
        /// This flag is set only by a forward navigation in OnNavigatedFrom. While it is set,
        /// Unloaded releases the model.
        /// </summary>
        private bool cleaned = false;

		public SharePicture()
		{
			InitializeComponent();
            
            // The view model gets this page's Dispatcher, so it can post updates back to the UI
            // thread.
            model = new NewImageSharingViewModel(this,this.Dispatcher);
                             
            SharingToggle.DataContext = model;

            sharingIndicator.DataContext = DMR.instance.SharingStatus;

            DataContext = model;

            // The initial roles come from the XAML grids: currentGrid is shown, previousGrid is
            // waiting to the left and nextGrid to the right.
            middle = currentGrid;
            left = previousGrid;
            right = nextGrid;
		}

		private void PhoneApplicationPage_Loaded(object sender, System.Windows.RoutedEventArgs e)


		{
            model.ViewLoaded();
		}

		private void PhoneApplicationPage_Unloaded(object sender, System.Windows.RoutedEventArgs e)
		{
            model.ViewUnloaded();

            // The model is dropped only after OnNavigatedFrom has already called CleanReferences
            // on it.
            if (cleaned)
            {
                model = null;
            }
		}

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            model.ViewOnNavigatedTo(NavigationContext.QueryString, e);

            // For example, if MediaAddedCount is 2 and SlideShowName is "Trip", the bar shows the
            // resource text with 'Slideshow_Name' replaced by "Trip". Both values are then reset,
            // so the message shows only once.
            if (AppUtils.MediaAddedCount > 0)
            {
                this.progressBar.Text = AppResources.NwwpDLNAPicaddedStatusBarText.Replace("'Slideshow_Name'", AppUtils.SlideShowName);
                this.progressBar.IsVisible = true;
                this.progressBar.IsIndeterminate = false;

                enableSysTray();

                timer = new System.Windows.Threading.DispatcherTimer();
                // The status text stays visible for 3 seconds before timer_Tick hides it.
                timer.Interval = new TimeSpan(0, 0, 3);
                timer.Tick += new EventHandler(timer_Tick);
                timer.Start();
                AppUtils.MediaAddedCount = 0;
                AppUtils.SlideShowName = "";
            }
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped on its first tick, so it fires only once.
            this.timer.Stop();

            this.progressBar.IsVisible = false;
            disableSysTray();
        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            model.ViewOnNavigatedFrom(e);

            // References are released only when the navigation mode is Forward. Other modes leave
            // the model and bindings in place.
            if(e.NavigationMode == System.Windows.Navigation.NavigationMode.Forward)
            {
                if(model != null)
                {
                    model.CleanReferences();
                }

                if (timer != null)
                {
                    // A new delegate for the same method on the same instance compares equal, so
                    // this detaches the handler that was added earlier.
                    timer.Tick -= new EventHandler(timer_Tick);
                }

                if (sharingIndicator != null)
                {
                    sharingIndicator.DataContext = null;
                    sharingIndicator.CleanReferences();
                }

                DataContext = null;
                if (SharingToggle != null)
                {
                    SharingToggle.DataContext = null;
                }

                cleaned = true;
            }
        }

        /// <summary>
        /// Closes the shared popup if it is open, then removes leading back-stack entries for the
        /// device list and settings pages. The back press then lands past them.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            int i = NavigationService.BackStack.Count();
            if (MainPage.popup.IsOpen)
            {
                MainPage.popup.IsOpen = false;
            }
            if (i >= 1)
            {
                string test = (NavigationService.BackStack.ElementAt(0).Source).ToString();
            }
            // List of pages that we do not have to if back key having those in journal with two consecutive hops
            if (i > 1)
            {
                // For example, with a back stack of [Settings.xaml, Device_list.xaml,
                // MainPage.xaml], the count is 3 and both leading entries are removed, so back
                // returns to MainPage.
                while ((NavigationService.BackStack.ElementAt(0).Source).ToString().Contains("/Device_list.xaml") || (NavigationService.BackStack.ElementAt(0).Source).ToString().Contains("/Settings.xaml"))   //if device_list.xaml exists in navigation back stack first 
                {
                    NavigationService.RemoveBackEntry();    //remove it and forward to transition state using back key
                }
            }
     
        }

        protected override void OverrideAppNotificationBarColors()
        {
            pageSystemTrayOpacity = 0.5;
            base.OverrideAppNotificationBarColors();
        }

        #region animation code
        /// <summary>
        /// The direction comes from the sign of the total drag, and whether it commits depends on
        /// the final velocity and the view model's end flags. For example, a rightward drag with a
        /// release velocity of at least 0 that is not at the left end runs goRight. A leftward
        /// fling, or a drag at the end, runs the snap-back storyboard instead. A total translation
        /// of exactly 0 takes the left branch.
        /// </summary>
        private void CurrentImage_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            try
            {
                // Decide whether the swipe was to the right or left.      
                if (e.TotalManipulation.Translation.X > 0)
                {
                    // Right.     
                    if (e.FinalVelocities.LinearVelocity.X >= 0 && !model.IsLeftEndReached)
                    {
                        // Storyboard targets are rebound on every swipe because the grid held in
                        // each field changes after each rotation.
                        Storyboard.SetTarget(goRight480, this.middle);
                        Storyboard.SetTarget(goRight0, this.left);
                        goRight.Begin();
                    }
                    else
                    {
                        Storyboard.SetTarget(goMiddleR0, this.middle);
                        Storyboard.SetTarget(goMiddleR480, this.left);
                        goMiddleFromRight.Begin();
                    }
                }
                else
                {
                    // Left. 
                    if (e.FinalVelocities.LinearVelocity.X <= 0 && !model.IsRightEndReached)
                    {
                        Storyboard.SetTarget(goLeft480, this.middle);
                        Storyboard.SetTarget(goLeft0, this.right);
                        goLeft.Begin();
                    }
                    else
                    {
                        Storyboard.SetTarget(goMiddleL0, this.middle);
                        Storyboard.SetTarget(goMiddleL480, this.right);
                        goMiddleFromLeft.Begin();
                    }
                }
            }
            catch (InvalidOperationException)
            {
            }
        }
        #endregion

        #region animation

        /// <summary>
        /// Rotates the roles after a right swipe: the old left becomes middle, the old middle
        /// becomes right, and the old right wraps round to left. The transforms are then reset to
        /// 0, -480 and 480, so the wrapped grid starts off-screen.
        /// </summary>
        private void goRight_Completed(object sender, EventArgs e)
        {
            // Stop the animation.       
            goRight.Stop();
            Grid temp = this.right;

            this.right = this.middle;
            this.middle = this.left;
            this.left = temp;

            // The model is told about the move only after the rotation, so it works against the
            // new middle grid.
            model.ImageGoRight();

            ((CompositeTransform)middle.RenderTransform).TranslateX = 0;
            ((CompositeTransform)left.RenderTransform).TranslateX = -480;
            ((CompositeTransform)right.RenderTransform).TranslateX = 480;
        }

        /// <summary>
        /// Mirrors goRight_Completed: the old right becomes middle, the old middle becomes left,
        /// and the old left wraps round to right.
        /// </summary>
        private void goLeft_Completed(object sender, EventArgs e)
        {
            // Stop the animation.      
            goLeft.Stop();
            Grid temp = this.left;
            this.left = this.middle;
            this.middle = this.right;
            this.right = temp;

            model.ImageGoLeft();

            ((CompositeTransform)middle.RenderTransform).TranslateX = 0;
            ((CompositeTransform)left.RenderTransform).TranslateX = -480;
            ((CompositeTransform)right.RenderTransform).TranslateX = 480;
        }

        /// <summary>
        /// Snap-back only restores the resting offsets, and neither the grid roles nor the model
        /// change.
        /// </summary>
        private void goMiddleFromRight_Completed(object sender, EventArgs e)
        {
            // Stop the animation.      
            goMiddleFromRight.Stop();
            ((CompositeTransform)middle.RenderTransform).TranslateX = 0;
            ((CompositeTransform)left.RenderTransform).TranslateX = -480;
            ((CompositeTransform)right.RenderTransform).TranslateX = 480;
        }

        private void goMiddleFromLeft_Completed(object sender, EventArgs e)
        {
            // Stop the animation.      
            goMiddleFromLeft.Stop();
            ((CompositeTransform)middle.RenderTransform).TranslateX = 0;
            ((CompositeTransform)left.RenderTransform).TranslateX = -480;
            ((CompositeTransform)right.RenderTransform).TranslateX = 480;

        }

        /// <summary>
        /// All three grids follow the finger while keeping 480 apart. For example, a cumulative
        /// drag of 100 puts middle at 100, left at -380 and right at 580.
        /// </summary>
        private void CurrentImage_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            ((CompositeTransform)middle.RenderTransform).TranslateX = e.CumulativeManipulation.Translation.X;
            ((CompositeTransform)left.RenderTransform).TranslateX = -480 + e.CumulativeManipulation.Translation.X;
            ((CompositeTransform)right.RenderTransform).TranslateX = 480 + e.CumulativeManipulation.Translation.X;
        }
        #endregion

        #region button handlers
        private void AddToSlideshow_Click(object sender, EventArgs e)
        {
            model.AddToSlideShow();
        }
        #endregion

        /// <summary>
        /// The app bar is fully opaque while its menu is open and half transparent otherwise.
        /// </summary>
        private void AppBar_StateChanged(object sender, ApplicationBarStateChangedEventArgs e)
        {
            ApplicationBar appbar = (ApplicationBar)sender;
            appbar.Opacity = (e.IsMenuVisible ? 1.0 : 0.5);
        }
    }
}
