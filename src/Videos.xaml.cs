/*
 * Lists videos and tells a single tap from a double tap on an item. A tap starts a background
 * thread that waits 350 ms and then checks whether DoubleTap set the flag. It then quick-shares
 * the video or opens sharing with the current pivot index, posting either call to the UI thread. A
 * forward navigation releases bindings and drops the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DlnaApplication.Model;
using DlnaApplication.Utils;
using DlnaApplication.ViewModel.Classes;
using System.Windows.Navigation;
using System.Threading;
using System.ComponentModel;
using DlnaApplication.View.Controls;

namespace DlnaApplication
{
    public partial class Videos : DlnaPhoneApplicationPage
	{
        private VideoViewModel vm;

        /// <summary>
        /// Set on the UI thread by grid_DoubleTap, then read and cleared by the waiter thread that
        /// gridItem_Tap starts.
        /// </summary>
        private bool doubletap = false;

		public Videos()
		{
			InitializeComponent();

            vm = new VideoViewModel(this);

            sharingIndicator.DataContext = DMR.instance.SharingStatus;

			DataContext = vm;
		}
		#region navigation
        private void PhoneApplicationPage_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (vm != null)
            {
                vm.ViewLoaded();
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            vm.ViewOnNavigatedTo(NavigationContext.QueryString, e);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            vm.ViewOnNavigatedFrom(e);

            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Forward)
            {
                if (vm != null)
                {
                    vm.CleanReferences();
                }

                if (sharingIndicator != null)
                {
                    sharingIndicator.CleanReferences();
                    sharingIndicator.DataContext = null;
                }

                DataContext = null;

                // After this, PhoneApplicationPage_Loaded skips its call because vm is null.
                vm = null;
            }
        }


        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
        }
        #endregion

        #region taps
        private void gridItem_Tap(object sender, GestureEventArgs e)
        {
            // The item is taken from the tapped grid's DataContext on the UI thread, before the
            // wait starts.
            VideoItem vitem = (VideoItem)((Grid)sender).DataContext;

            // The 350 ms sleep gives a following DoubleTap event time to set the flag before the
            // choice is made.
            ThreadStart wt = new ThreadStart(delegate()
            {
                try
                {
                    Thread.Sleep(350);
                }
                catch (ArgumentNullException)
                {
                }
                finally
                {
                    if (doubletap)
                    {
                        doubletap = false;
                        // The flag is cleared before sharing, so the next single tap is not
                        // treated as a double.
                        Dispatcher.BeginInvoke(delegate()
                        {
                            vm.QuickShare(vitem);
                        });
                    }
                    else
                    {
                        // The selected pivot index is read inside the posted delegate, on the UI
                        // thread, when it runs.
                        Dispatcher.BeginInvoke(delegate()
                        {
                            vm.LaunchVideoShare(vitem, VideoPivot.SelectedIndex);
                        });
                    }
                }
            });

            Thread waiter = new Thread(wt);
            waiter.Name = "waiter";
            waiter.Start();
        }

        private void sharingIndicator_Tap(object sender, SharingIndicatorEventArgs e)
        {
            vm.LaunchNowPlaying();
        }

        private void grid_DoubleTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            doubletap = true;
        }
        #endregion
    }
}
