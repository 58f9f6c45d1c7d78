/*
 * Code-behind for an album page whose list box mixes sub-album rows and picture rows, backed by
 * AlbumPicturesViewModel2. A picture tap starts a short waiter thread; if a double tap arrives
 * before it wakes, the picture is quick-shared, otherwise it is opened. Album taps, and back
 * presses while inside a sub-album, run the model's navigation between a turnstile out-animation
 * and the matching in-animation. When the list stops scrolling, the model gets the first visible
 * item index to load pictures for. Back navigation detaches handlers and drops the model. The
 * converters choose visibility and image sources for row templates.
 */
using System.Collections.Generic;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Windows.Data;
using System.Windows.Controls;
using DlnaApplication.Model;
using DlnaApplication.ViewModel.Classes;
using System.Threading;
using System.Windows.Input;
using System.Windows.Navigation;
using DlnaApplication.Utils;
using System;
using System.ComponentModel;
using System.Windows.Threading;


namespace DlnaApplication
{
    public partial class AlbumPictures : DlnaPhoneApplicationPage
    {
        AlbumPicturesViewModel2 model;
        /// <summary>
        /// Set by Image_DoubleTap and read by the waiter thread after its 350 ms sleep; true at
        /// that moment turns the pending tap into a quick share.
        /// </summary>
        bool doubletap = false;
        /// <summary>
        /// While this thread is alive, further picture taps start no new waiter; they only clear
        /// doubletap.
        /// </summary>
        Thread tapThread;
        /// <summary>
        /// The list box's ScrollStates group, kept so its handler can be detached on back
        /// navigation.
        /// </summary>
        VisualStateGroup subAlbumScrollViewerGroup = null;

        public AlbumPictures()
        {
            InitializeComponent();

            model = new AlbumPicturesViewModel2(this);
            DataContext = model;            
            Loaded += new RoutedEventHandler(AlbumPictures_Loaded);
            sharingIndicator.DataContext = DMR.instance.SharingStatus;
        }
        protected void AlbumPictures_Loaded(object sender, RoutedEventArgs e)
        {
            model.ViewLoaded();
            // Runs on Loaded, when the list box template can be searched for its scroll states; if
            // no group is found, no scroll handler is attached.
            ManageVisualStates();
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            model.ViewOnNavigatedTo(null, e);
            model.OnPageLoaded();
            // TiltableItems is shared by all pages, so ListBoxItem tilt is removed only while this
            // page is shown and added back in OnNavigatedFrom.
            Microsoft.Phone.Controls.TiltEffect.TiltableItems.Remove(typeof(ListBoxItem));
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            model.ViewOnNavigatedFrom(e);
            Microsoft.Phone.Controls.TiltEffect.TiltableItems.Add(typeof(ListBoxItem));
            // On back navigation the page is discarded: handlers are detached and model is set to
            // null, which the waiter thread's dispatched callbacks check before using it.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                DataContext = null;
                Loaded -= new RoutedEventHandler(AlbumPictures_Loaded);
                if (subAlbumScrollViewerGroup != null)
                {
                    subAlbumScrollViewerGroup.CurrentStateChanged -= new EventHandler<System.Windows.VisualStateChangedEventArgs>(subAlbumScrollViewerGroup_CurrentStateChanged);
                }
                model.CleanReferences();
                sharingIndicator.DataContext = null;
                sharingIndicator.CleanReferences();
                model = null;
            }
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
            // Inside a sub-album, back moves up within this page behind a backward turnstile and
            // cancels the page back navigation; at the top level the model is told and the
            // navigation goes on.
            if (model.IsSubAlbum())
            {
                Action goBackAction = () =>
                {
                    model.GoBack();
                };
                PerformTransition(goBackAction, true);
                e.Cancel = true;
            }
            else
            {
                model.GoBack();
            }
        }

        private void Image_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The sender's DataContext is read as an XnaImageItem; a null item or one with MediaId
            // 0 only clears doubletap.
            var clicked = (XnaImageItem)((System.Windows.Controls.Image)sender).DataContext;
            if (clicked != null && clicked.MediaId != 0)
            {
                if (tapThread == null || !tapThread.IsAlive)
                {
                    // The waiter sleeps 350 ms so a double tap can set doubletap first, then posts
                    // either QuickShare or ImageSelected to the UI thread.
                    tapThread = new Thread(new ThreadStart(delegate()
                                    {
                                        try
                                        {
                                            Thread.Sleep(350);
                                        }
                                        catch (System.ArgumentOutOfRangeException)
                                        {
                                        }
                                        finally
                                        {
                                            if (doubletap)  // Doubletap occoured on timeout,
                                            {
                                                // reset doubletap, not really necessary, but to be sure
                                                doubletap = false;

                                                this.Dispatcher.BeginInvoke(() =>
                                                {
                                                    // The page may have been left by back navigation
                                                    // during the wait, which sets model to null.
                                                    if (model != null)
                                                    {
                                                        model.QuickShare(clicked);
                                                    }
                                                });
                                            }
                                            else  // Doubletap didn't occour, navigate to the image
                                            {
                                                // Opening the Picture screen
                                                this.Dispatcher.BeginInvoke(() =>
                                                {
                                                    if (model != null)
                                                    {
                                                        model.ImageSelected(clicked);
                                                    }
                                                });
                                            }
                                        }
                                    }));
                    tapThread.Name = "waiter";
                    tapThread.Start();
                }
                else
                {
                    // A tap while the waiter still runs starts nothing and clears doubletap.
                    doubletap = false;
                }
            }
            else
            {
                doubletap = false;
            }
        }

        /// <summary>
        /// Plays an out-animation on the page, runs task, then plays the matching in-animation:
        /// inTransition true gives BackwardOut then BackwardIn, false gives ForwardOut then
        /// ForwardIn. When the out-animation completes it is paused so the page stays in its end
        /// pose, a BackgroundWorker queues task on the dispatcher, and RunWorkerCompleted starts
        /// the in-animation, which is stopped once it completes.
        /// </summary>
        private void PerformTransition(Action task, bool inTransition)
        {
            TurnstileTransitionMode mode = inTransition ? TurnstileTransitionMode.BackwardOut : TurnstileTransitionMode.ForwardOut;
            TurnstileTransitionMode compMode = inTransition ? TurnstileTransitionMode.BackwardIn : TurnstileTransitionMode.ForwardIn;

            Action compTransAction = new Action(() =>
            {
                TurnstileTransition compTransition = new TurnstileTransition() { Mode = compMode };
                ITransition compitrans = compTransition.GetTransition(this);
                compitrans.Completed += (a, b) =>
                {
                    compitrans.Stop();
                };
                compitrans.Begin();
            });

            TurnstileTransition t = new TurnstileTransition() { Mode = mode };
            ITransition trans = t.GetTransition(this);                       
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (a, b) =>
            {
                this.Dispatcher.BeginInvoke(task);
            };

            worker.RunWorkerCompleted += (a, b) =>
            {
                compTransAction();
            };

            trans.Completed += (a, b) =>
            {
                trans.Pause();
                worker.RunWorkerAsync();
            };
            trans.Begin();
        }

        private void Album_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Only Image senders are handled; the image's Name carries its position in the row
            // before the first dot.
            if (sender.GetType() == typeof(System.Windows.Controls.Image))
            {
                var clickedImageAlbum = (System.Windows.Controls.Image)sender;
                try
                {
                    // For a Name of "2.Cover" the text before the first dot is "2", so the third
                    // RowItems entry of the row's XnaSplittedItem is taken; a non-numeric or too
                    // large prefix is caught and logged.
                    int index = Convert.ToInt32(clickedImageAlbum.Name.Split('.')[0]);

                    XnaAlbumItem clicked = (XnaAlbumItem)((((DlnaApplication.Model.XnaSplittedItem)((System.Windows.Controls.Image)sender).DataContext).RowItems)[index]);

                    PerformTransition(() =>
                    {
                        //all stuff we do inside here will be synch. We will need a new thread to handle any async stuff
                            model.AlbumSelected(clicked);
                    }, false);

                }
                catch (System.FormatException ex)
                {
                    DebugUtils.printExceptionToTrace("AlbumPictures::Album_Tap", ex);
                }
                catch (System.OverflowException ex)
                {
                    DebugUtils.printExceptionToTrace("AlbumPictures::Album_Tap", ex);
                }
            }
        }

        private void Image_DoubleTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            doubletap = true;
        }

        /// <summary>
        /// Here the whole Name is the row index, e.g. "0" for the first item; a throwaway Image
        /// gets that row item as DataContext so Image_Tap's single and double tap handling is
        /// reused.
        /// </summary>
        private void SplittedImage_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            try
            {
                var image = new System.Windows.Controls.Image();
                int imageIndex = Convert.ToInt32(((System.Windows.Controls.Image)sender).Name);
                image.DataContext = ((((DlnaApplication.Model.XnaSplittedItem)((System.Windows.Controls.Image)sender).DataContext).RowItems))[imageIndex];
                Image_Tap(image, e);
            }
            catch (System.FormatException ex)
            {
                DebugUtils.printExceptionToTrace("AlbumPictures::Album_Tap", ex);
            }
            catch (System.OverflowException ex)
            {
                DebugUtils.printExceptionToTrace("AlbumPictures::Album_Tap", ex);
            }
        }

        void sharingIndicator_Tap(object sender, DlnaApplication.View.Controls.SharingIndicatorEventArgs e)
        {
            model.LaunchNowPlaying();
        }

        private void ManageVisualStates()
        {
            subAlbumScrollViewerGroup = PicturesListsViewModel.GetVisualStateGroup(AlbumImageListBox, "ScrollStates");
            if (subAlbumScrollViewerGroup != null)
            {
                // Detaching before attaching keeps one subscription when Loaded fires again.
                subAlbumScrollViewerGroup.CurrentStateChanged -= new EventHandler<System.Windows.VisualStateChangedEventArgs>(subAlbumScrollViewerGroup_CurrentStateChanged);
                subAlbumScrollViewerGroup.CurrentStateChanged += new EventHandler<System.Windows.VisualStateChangedEventArgs>(subAlbumScrollViewerGroup_CurrentStateChanged);
            }
        }

        void subAlbumScrollViewerGroup_CurrentStateChanged(object sender, System.Windows.VisualStateChangedEventArgs e)
        {
            // Only the change into NotScrolling triggers loading, not each scroll state change.
            if (e.NewState.Name == "NotScrolling")
            {
                model.LoadVisibleAlbumPictures(PicturesListsViewModel.GetFirstVisibleListboxItemIndex(AlbumImageListBox));
            }
        }
    }

    /// <summary>
    /// Visible for XnaAlbumItem values and collapsed for anything else, null included;
    /// PicturesVisibilityConverter returns the opposite, so a template shows either its album or
    /// its picture parts. ConvertBack returns null, so these converters serve one-way bindings.
    /// </summary>
    public class AlbumsVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is XnaAlbumItem ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    public class PicturesVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is XnaAlbumItem ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Looks up the item at the index given by parameter in an
    /// ObservableCollection&lt;XnaImageItem&gt; and returns its Source. With parameter "2", three
    /// items give the third item's Source and two items give null; a non-numeric parameter or a
    /// value of another type also gives null.
    /// </summary>
    public class ValidatePath : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int index = 0;

            try
            {
                index = System.Convert.ToInt32(parameter);
                var browsePath = value as System.Collections.ObjectModel.ObservableCollection<XnaImageItem>;

                if (browsePath != null && index < browsePath.Count)
                {
                    return browsePath[index].Source;
                }
            }
            catch (System.FormatException) { }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Same index lookup as ValidatePath, returning Visible when that item's IsBorderVisible is
    /// true and Collapsed when it is false, out of range, or the parameter cannot be converted.
    /// </summary>
    public class ValidateVisibility : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                int index = System.Convert.ToInt32(parameter);
                var paths = value as System.Collections.ObjectModel.ObservableCollection<XnaImageItem>;

                if (paths != null && index < paths.Count)
                {
                    return paths[index].IsBorderVisible ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            catch (System.FormatException) { }
            catch (System.InvalidCastException) { }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
