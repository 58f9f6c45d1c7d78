/*
 * Code-behind for a now-playing screen that drives a MusicSharingViewModel created with the page
 * and its Dispatcher. Each transport button tells a tap from a press-and-hold: Hold starts seeking
 * and sets isSeeking, the release stops seeking and stamps TotalTicks, and a Click arriving within
 * 200 ms of that release is ignored instead of skipping a track. Cover art sits on three grids
 * held in the middle, left and right fields, 480 pixels apart. Dragging moves all three together,
 * and on release a storyboard either slides to a neighbour, after which the roles rotate and the
 * view model moves, or slides back. SetPlayState sends its icon changes through the image's
 * dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;
using DlnaApplication.ViewModel;
using System.Windows.Controls;
using DlnaApplication.Model;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.ComponentModel;
using Microsoft.Phone.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Data;


namespace DlnaApplication
{
    public partial class MusicSharingScreen : DlnaPhoneApplicationPage
    {
        private const string PauseIconUriString = "/Icons/pause_48x48.png";
        private const string PlayIconUriString = "/Icons/play_48x48.png";

        private MusicSharingViewModel vm;
        public bool isSeeking { get; set; }

        public MusicSharingScreen()
        {
            InitializeComponent();
            vm = new MusicSharingViewModel(this, Dispatcher);
            sharingIndicator.DataContext = Model.DMR.instance.SharingStatus;
            this.DataContext = vm;
            // The roles start as the XAML grids but rotate after each swipe, so later code must go
            // through these fields, not the XAML names.
            middle = currentGrid;
            left = previousGrid;
            right = nextGrid;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            
            int count = NavigationService.BackStack.Count();

            if (count > 1)
            {
                // BackStack lists the most recent entry first and RemoveBackEntry removes that
                // entry, so this strips the device list and settings pages off the top so that
                // Back skips them.
                while (NavigationService.BackStack.ElementAt(0).Source.ToString().Contains("/Device_list.xaml") || NavigationService.BackStack.ElementAt(0).Source.ToString().Contains("/Settings.xaml"))
                {
                    NavigationService.RemoveBackEntry();
                }
            }

            // UseXnaLib on the shared playlist is switched off on every arrival, before the view
            // model sees the query string.
            if (Model.DMR.instance.Playlist.UseXnaLib)
                Model.DMR.instance.Playlist.UseXnaLib = false;
 
            vm.ViewOnNavigatedTo(this.NavigationContext.QueryString, e);
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
            vm.ViewOnNavigatedFrom(null);
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // Back closes the shared MainPage popup, but the navigation itself is not cancelled
            // here.
            if (MainPage.popup.IsOpen)
            {
                MainPage.popup.IsOpen = false;
                
            }

            vm.BackKeyPressed();
            base.OnBackKeyPress(e);
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            vm.ViewLoaded();
        }

        private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
        {
            vm.ViewUnloaded();
        }

        /// <summary>
        /// Holds Environment.TickCount from the moment a seek ended by release, and 0 otherwise;
        /// the Click handlers compare against it.
        /// </summary>
        int TotalTicks = 0;
        private void btnRewind_Click(object sender, RoutedEventArgs e)
        {
            if (isSeeking)
            {
                vm.SeekStopped();
            }
            else
            {
                // Example: a release ending a seek at tick 10000 followed by a Click at 10120
                // gives 120 < 200, so the Click is swallowed and the stamp cleared; a Click at
                // 10300 skips back as normal.
                if ((TotalTicks > 0))
                {
                    if ((Environment.TickCount - TotalTicks) < (200))
                    {
                        TotalTicks = 0;
                    }
                    else
                    {
                        vm.PreviousContent();
                    }
                }
                else
                {
                    vm.PreviousContent();
                }
            }
        }

        private void btnFForward_Click(object sender, RoutedEventArgs e)
        {
            if (isSeeking)
            {
                vm.SeekStopped();
            }
            else
            {
                // Same 200 ms window as btnRewind_Click, with a swallowed Click clearing the stamp
                // and a later one moving to the next track.
                if ((TotalTicks > 0))
                {
                    if ((Environment.TickCount - TotalTicks) < (200))
                    {
                        TotalTicks = 0;
                    }
                    else
                    {
                        vm.NextContent();
                    }
                }
                else
                {
                    vm.NextContent();
                }
            }
        }

        /// <summary>
        /// Static, so both icons are built once and shared by every instance of the page.
        /// </summary>
        private static BitmapImage PauseImage = new BitmapImage(new Uri(PauseIconUriString, UriKind.Relative));
        private static BitmapImage PlayImage = new BitmapImage(new Uri(PlayIconUriString, UriKind.Relative));

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            vm.PauseContent();
        }

        /// <summary>
        /// Paused and Stopped both show the play icon and Playing shows pause; any other state
        /// leaves the icon as it is.
        /// </summary>
        public void SetPlayState(View.Controls.RendererState state)
        {
            switch (state)
            {
                case View.Controls.RendererState.Paused:
                    this.imgPlayPause.Dispatcher.BeginInvoke(() =>
                    {
                        imgPlayPause.Source = PlayImage;
                    });
                    break;
                case View.Controls.RendererState.Playing:
                    this.imgPlayPause.Dispatcher.BeginInvoke(() =>
                    {
                        imgPlayPause.Source = PauseImage;
                    });
                    break;
                case View.Controls.RendererState.Stopped:
                    this.imgPlayPause.Dispatcher.BeginInvoke(() =>
                    {
                        imgPlayPause.Source = PlayImage;
                    });
                    break;
            }
        }

        private void btnFForward_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            isSeeking = true;
            vm.SeekForwardStarted();
        }

        private void btnRewind_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            isSeeking = true;
            vm.SeekRewindStarted();
        }

        /// <summary>
        /// Sets fresh one-way bindings from the view model's NowPlaying title, album and artist,
        /// replacing whatever binding those text blocks held.
        /// </summary>
        public void Rebind()
        {
            Binding b1 = new Binding("NowPlaying.Title");
            b1.Source = vm;
            b1.Mode = BindingMode.OneWay;
            this.SongTitle.SetBinding(TextBlock.TextProperty, b1);
            Binding b2 = new Binding("NowPlaying.Album");
            b2.Source = vm;
            b2.Mode = BindingMode.OneWay;
            this.SongAlbum.SetBinding(TextBlock.TextProperty, b2);
            Binding b3 = new Binding("NowPlaying.Artist");
            b3.Source = vm;
            b3.Mode = BindingMode.OneWay;
            this.SongArtist.SetBinding(TextBlock.TextProperty, b3);
        }

        private Grid middle;
        private Grid left;
        private Grid right;

        /// <summary>
        /// Example: a drag 100 pixels right ending with positive velocity runs goRight, moving
        /// middle to 480 and left to 0; ending with negative velocity it springs back with
        /// goMiddleFromRight. For zero or leftward translation only the final velocity decides
        /// between goLeft and goMiddleFromLeft.
        /// </summary>
        private void CurrentImage_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            try
            {
                if (!vm.swipingNotAllowed && vm.XnaSongs.Count > 1)
                {
                    if (e.TotalManipulation.Translation.X > 0)
                    {
                        if (e.FinalVelocities.LinearVelocity.X > 0)
                        {
                            Storyboard.SetTarget(goRight480, middle);
                            Storyboard.SetTarget(goRight0, left);
                            goRight.Begin();
                        }
                        else
                        {
                            Storyboard.SetTarget(goMiddleR0, middle);
                            Storyboard.SetTarget(goMiddleR480, left);
                            goMiddleFromRight.Begin();
                        }
                    }
                    else if (e.FinalVelocities.LinearVelocity.X < 0)
                    {
                        Storyboard.SetTarget(goLeft480, middle);
                        Storyboard.SetTarget(goLeft0, right);
                        goLeft.Begin();
                    }
                    else
                    {
                        Storyboard.SetTarget(goMiddleL0, middle);
                        Storyboard.SetTarget(goMiddleL480, right);
                        goMiddleFromLeft.Begin();
                    }
                }
            }
            catch (InvalidOperationException)
            {
            }        
        }

        private void goRight_Completed(object sender, EventArgs e)
        {
            // Stopping the storyboard drops the animated values, so the TranslateX assignments
            // below take effect instead of being overridden.
            goRight.Stop();
            // After a right slide the old left grid is shown, the old middle becomes right, and
            // the old right wraps round to left, ready to hold the next cover.
            Grid temp = right;
            right = middle;
            middle = left;
            left = temp;

            vm.ImageGoRight();
            ((CompositeTransform)middle.RenderTransform).TranslateX = 0;
            ((CompositeTransform)left.RenderTransform).TranslateX = -480;
            ((CompositeTransform)right.RenderTransform).TranslateX = 480;
            TextBoxFlip.Begin();
        }

        private void goLeft_Completed(object sender, EventArgs e)
        {
            goLeft.Stop();
            Grid temp = left;
            left = middle;
            middle = right;
            right = temp;

            // Mirror of goRight_Completed: the old right grid becomes middle, the old middle
            // becomes left, and the old left wraps round to right.
            vm.ImageGoLeft();
            ((CompositeTransform)middle.RenderTransform).TranslateX = 0;
            ((CompositeTransform)left.RenderTransform).TranslateX = -480;
            ((CompositeTransform)right.RenderTransform).TranslateX = 480;
            TextBoxFlip.Begin();
        }

        private void goMiddleFromRight_Completed(object sender, EventArgs e)
        {
            // Roles are unchanged on a snap-back; only the positions are reset to -480, 0 and 480.
            goMiddleFromRight.Stop();
            ((CompositeTransform)middle.RenderTransform).TranslateX = 0;
            ((CompositeTransform)left.RenderTransform).TranslateX = -480;
            ((CompositeTransform)right.RenderTransform).TranslateX = 480;
        }

        private void goMiddleFromLeft_Completed(object sender, EventArgs e)
        {
            goMiddleFromLeft.Stop();
            ((CompositeTransform)middle.RenderTransform).TranslateX = 0;
            ((CompositeTransform)left.RenderTransform).TranslateX = -480;
            ((CompositeTransform)right.RenderTransform).TranslateX = 480;
        }

        private void CurrentImage_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Restarting a running sharingTimer on each drag step starts its interval over, so it
            // does not fire while the user is swiping.
            if (vm.sharingTimer.IsEnabled)
            {
                vm.sharingTimer.Stop();
                vm.sharingTimer.Start();
            }


            // Example: a drag of -50 puts middle at -50, left at -530 and right at 430, keeping
            // the grids 480 apart under the finger.
            if (!vm.swipingNotAllowed && vm.XnaSongs.Count > 1)
            {
                ((CompositeTransform)middle.RenderTransform).TranslateX = e.CumulativeManipulation.Translation.X;
                ((CompositeTransform)left.RenderTransform).TranslateX = -480 + e.CumulativeManipulation.Translation.X;
                ((CompositeTransform)right.RenderTransform).TranslateX = 480 + e.CumulativeManipulation.Translation.X;
            }
        }

        private void TextBoxFlip_Completed(object sender, EventArgs e)
        {
            TextBoxFlip.Stop();
        }

        private void Button_ManipulationCompleted_FForward(object sender, ManipulationCompletedEventArgs e)
        {
            // Each release clears the stamp and only records a fresh one if it ended a seek, so a
            // plain tap is never swallowed by an old stamp.
            TotalTicks = 0;

            if (isSeeking)
            {
                TotalTicks = Environment.TickCount;
                vm.SeekStopped();
            }
        }

        private void Button_ManipulationCompleted_Rewind(object sender, ManipulationCompletedEventArgs e)
        {
            TotalTicks = 0;
            if (isSeeking)
            {
                TotalTicks = Environment.TickCount;
                vm.SeekStopped();
            }
        }

        protected override void OverrideAppNotificationBarColors()
        {
            // Set before calling the base method, which then applies the tray colours with this
            // opacity.
            pageSystemTrayOpacity = 0.5;
            base.OverrideAppNotificationBarColors();
        }
    }
}
