/*
 * Lays out a media transport bar: play/pause, previous, next and a seek slider with elapsed and
 * remaining time text. Each button click and slider gesture is passed on as one of the public
 * events, and seek events carry the slider position in SeekTime. Owners call SetPlayState from any
 * thread to swap the play/pause icon, and set ShowSeekBar to hide or show the slider and both time
 * texts together. When a drag ends, the slider's Value is bound two-way to ElapsedTime on the
 * current DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using DlnaApplication.Model;
using System.Windows.Controls.Primitives;
using DlnaApplication.Toolkit.Util;
using DlnaApplication.Utils;

namespace DlnaApplication.View.Controls
{
    public partial class SharingControlsView : UserControl
    {
        // Image URIs for the play and pause images.
        private const string PauseIconUriString = "/Icons/pause_48x48.png";
        private const string PlayIconUriString = "/Icons/play_48x48.png";

        /// <summary>
        /// Static, so one pair of bitmaps is loaded once and shared by every instance of the
        /// control.
        /// </summary>
        private static BitmapImage PauseImage = new BitmapImage(new Uri(PauseIconUriString, UriKind.Relative));
        private static BitmapImage PlayImage = new BitmapImage(new Uri(PlayIconUriString, UriKind.Relative));

        #region Events
        /// <summary>
        /// Each event is raised only if it has subscribers, with a fresh args object per raise;
        /// only PressSeek and Seeking fill in SeekTime.
        /// </summary>
        public event EventHandler<SharingControlsEventArgs> PressPlay;
        public event EventHandler<SharingControlsEventArgs> PressPrev;
        public event EventHandler<SharingControlsEventArgs> PressNext;
        public event EventHandler<SharingControlsEventArgs> PressSeek;
        public event EventHandler<SharingControlsEventArgs> SeekStarted;
        public event EventHandler<SharingControlsEventArgs> Seeking;
        #endregion

        #region Properties
        /// <summary>
        /// Defaults to true, so the seek bar is shown unless a caller turns it off.
        /// </summary>
        public static readonly DependencyProperty ShowSeekBarProperty =
            DependencyProperty.Register("ShowSeekBar", typeof(bool), typeof(SharingControlsView),
            new PropertyMetadata(true, ShowSeekBarChanged));

        public bool ShowSeekBar
        {
            get { return (bool)GetValue(ShowSeekBarProperty); }
            set { SetValue(ShowSeekBarProperty, value); }
        }

        /// <summary>
        /// Collapsed, not Hidden, so turning the bar off also frees its layout space.
        /// </summary>
        static void ShowSeekBarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool state = (bool)e.NewValue;
            SharingControlsView control = (SharingControlsView)d;
            control.txtPlayTime.Visibility = state ? Visibility.Visible : Visibility.Collapsed;
            control.txtRemainTime.Visibility = state ? Visibility.Visible : Visibility.Collapsed;
            control.sldPlayTime.Visibility = state ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        public SharingControlsView()
        {
            InitializeComponent();
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            if (PressPrev != null)
                PressPrev(this, new SharingControlsEventArgs());
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            if (PressPlay != null)
                PressPlay(this, new SharingControlsEventArgs());
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (PressNext != null)
                PressNext(this, new SharingControlsEventArgs());
        }

        /// <summary>
        /// Raised when a touch drag on the slider begins, before any PressSeek for the same
        /// gesture.
        /// </summary>
        private void sldPlayTime_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            if (SeekStarted != null)
                SeekStarted(this, new SharingControlsEventArgs());
        }

        private void sldPlayTime_ManipulationCompleted(object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            if (PressSeek != null)
            {
                SharingControlsEventArgs arg = new SharingControlsEventArgs();
                // The double slider value is truncated toward zero, so 12.7 becomes a SeekTime of
                // 12.
                arg.SeekTime = (int)sldPlayTime.Value;
                PressSeek(this, arg);
            }

            // SetBinding replaces any existing binding on ValueProperty, so after each drag the
            // slider's position is driven by, and writes back to, ElapsedTime on whatever
            // DataContext is current at that moment.
            var bind = new System.Windows.Data.Binding("ElapsedTime");
            bind.Source = this.DataContext;
            bind.Mode = System.Windows.Data.BindingMode.TwoWay;

            sldPlayTime.SetBinding(RangeBase.ValueProperty, bind);
        }

        /// <summary>
        /// Fires for every value change, whether from the user or from the binding, so subscribers
        /// see the position during a drag as well as during normal updates.
        /// </summary>
        private void sldPlayTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (Seeking != null)
            {
                SharingControlsEventArgs arg = new SharingControlsEventArgs();
                arg.SeekTime = (int)e.NewValue;
                arg.SeekTime = (int)sldPlayTime.Value;
                Seeking(this, arg);
            }
        }

        /// <summary>
        /// Uses BeginInvoke on the image's dispatcher, so it can be called from non-UI threads and
        /// the change is queued rather than applied at once. Paused and Stopped both show the play
        /// icon, Playing shows pause, and any other state leaves the icon as it is.
        /// </summary>
        public void SetPlayState(RendererState state)
        {
            switch (state)
            {
                case RendererState.Paused:
                    imgPlayPause.Dispatcher.BeginInvoke(() =>
                    {
                        imgPlayPause.Source = PlayImage;
                    });
                    break;
                case RendererState.Playing:
                    imgPlayPause.Dispatcher.BeginInvoke(() =>
                        {
                            imgPlayPause.Source = PauseImage;
                        });
                    break;
                case RendererState.Stopped:
                    imgPlayPause.Dispatcher.BeginInvoke(() =>
                    {
                        imgPlayPause.Source = PlayImage;
                    });
                    break;
            }
        }

    }

    public class SharingControlsEventArgs : EventArgs
    {
        public int SeekTime { get; set; }
    }
}
