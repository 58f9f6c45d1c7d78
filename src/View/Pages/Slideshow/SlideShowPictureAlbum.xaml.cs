using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using DlnaApplication.ViewModel.Classes;
using DlnaApplication.Model;
using DlnaApplication.View.Controls;
using DlnaApplication.L10n;
using System.Windows.Navigation;
using DlnaApplication.ViewModel.Classes.Slideshow;
using System.ComponentModel;
using Microsoft.Phone.UserData;
using System.Windows.Data;
using System.Collections.ObjectModel;
using DlnaApplication.Utils;

namespace DlnaApplication.View.Pages.Slideshow
{
	/// <summary>
	/// View of the album pictures list
	/// </summary>
    public partial class SlideShowPictureAlbum : DlnaPhoneApplicationPage
    {
        private SlideShowPictureAlbumViewModel model;
        
        private string slideshowid;

        // scrolling states for the sub album pictures list
        private VisualStateGroup subAlbumScrollViewerGroup;


        public SlideShowPictureAlbum()
        {
            InitializeComponent();

            model = new SlideShowPictureAlbumViewModel(this);

            DataContext = model;

            Loaded += AlbumPictures_Loaded;

            this.sharingIndicator.DataContext = DMR.instance.SharingStatus;

            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).Text = DlnaApplication.L10n.AppResources.NwwpDLNASaveAppBarIconText;


        }

        /// <summary>
        /// called when the page has finished to load
        /// </summary>
        /// <param name="sender">the calling object</param>
        /// <param name="e">event arguments</param>
        protected void AlbumPictures_Loaded(object sender, RoutedEventArgs e)
        {
            model.ViewLoaded();

            ManageVisualStates();

        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Called with a null query string, and before the slideshowid check below.
            model.ViewOnNavigatedTo(null, e);

            // if the slideshow id is missing, go back
            if (!NavigationContext.QueryString.TryGetValue("slideshowid", out slideshowid))
            {
                NavigationService.GoBack();
                // Returning here keeps SetSlideShowId from being called without an id.
                return;
            }

            model.SetSlideShowId(slideshowid);

            // force a reload of the page
            model.OnPageLoaded();

            //remove the list item from the tiltable items so it won't tilt when clicked on the slideshow page
            Microsoft.Phone.Controls.TiltEffect.TiltableItems.Remove(typeof(ListBoxItem));
        }

        /// <summary>
        /// called when navigating away from this page
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            model.ViewOnNavigatedFrom(e);

            //add the list item to the tiltable items, so it will tilt when not viewing slideshow
            Microsoft.Phone.Controls.TiltEffect.TiltableItems.Add(typeof(ListBoxItem));
        }

        /// <summary>
        /// handle back keypress
        /// </summary>
        /// <param name="e"></param>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);

            // In a sub album, the page navigation is cancelled. Back instead plays a turnstile
            // transition that returns to the parent album. Otherwise navigation goes ahead and
            // model.GoBack also runs.
            if (model.IsSubAlbum())
            {
                Action backPressAction = () =>
                {
                    model.GoBack();
                };

                PerformTransition(backPressAction, true);
                e.Cancel = true;
            }
            else
            {
                model.GoBack();
            }
        }

        /// <summary>
        /// triggered when a thumbnail was clicked
        /// </summary>
        /// <param name="sender">the calling object</param>
        /// <param name="e">related events</param>
		private void Image_Tap(object sender, System.Windows.Input.GestureEventArgs e)
		{
			XnaImageItem img = (XnaImageItem)((Image)sender).DataContext;
            // Items carrying undefinedMediaId are ignored when tapped.
            if (img.MediaId != MediaItemBase.undefinedMediaId)
            {
                model.ImageSelected(img);
            }
        }

        /// <summary>
        /// Plays the turnstile out animation, holds it, runs task on the UI thread, then plays the
        /// turnstile in animation. A true inTransition uses the Forward modes and false uses the
        /// Backward modes.
        /// </summary>
        private void PerformTransition(System.Action task, bool inTransition)
        {
            TurnstileTransitionMode mode = inTransition ? TurnstileTransitionMode.ForwardOut : TurnstileTransitionMode.BackwardOut;
            TurnstileTransitionMode compMode = inTransition ? TurnstileTransitionMode.ForwardIn : TurnstileTransitionMode.BackwardIn;

            System.Action completionTransAction = () =>
            {
                var compTransition = new TurnstileTransition { Mode = compMode }.GetTransition(this);
                // Stopping the finished in animation resets the animated properties to their
                // unanimated values.
                compTransition.Completed += (a, b) => { compTransition.Stop(); };
                compTransition.Begin();
            };

            // turnstile out
            var transition = new TurnstileTransition { Mode = mode }.GetTransition(this);
            BackgroundWorker worker = new BackgroundWorker();
            // The worker only queues task on the dispatcher, so the task itself runs on the UI
            // thread. RunWorkerCompleted is raised after the queueing and starts the in animation.
            worker.DoWork += (a, b) => { this.Dispatcher.BeginInvoke(task); };
            worker.RunWorkerCompleted += (a, b) => { completionTransAction(); };

            transition.Completed += (a, b) =>
            {
                // Pause keeps the last frame of the out animation, so the page stays turned away
                // while task changes its content.
                transition.Pause();
                worker.RunWorkerAsync();
            };
            transition.Begin();
        }

        /// <summary>
        /// triggered when an album thumbnail was clicked
        /// </summary>
        /// <param name="sender">the calling object</param>
        /// <param name="e">related events</param>
        private void Album_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Exact type match, so subclasses of Image are ignored.
            if (sender.GetType() == typeof(Image))
            {
                try
                {
                    Image image = (Image)sender;
                    // The row index is the part of the image name before the first dot, or the
                    // whole name if there is no dot. Non-numeric or too-large values are logged
                    // and the tap is ignored.
                    int index = Convert.ToInt32(image.Name.Split('.')[0]);

                    // The item at that index must be an XnaAlbumItem. Only format and overflow
                    // errors are caught here.
                    XnaAlbumItem clicked = (XnaAlbumItem)((XnaSplittedItem)image.DataContext).RowItems[index];

                    PerformTransition(() => { model.AlbumSelected(clicked); }, false);
                }
                catch (FormatException ex)
                {
                    DebugUtils.printExceptionToTrace("AlbumPictures::Album_Tap", ex);
                }
                catch (OverflowException ex)
                {
                    DebugUtils.printExceptionToTrace("AlbumPictures::Album_Tap", ex);
                }

            }
        }

        /// <summary>
        /// triggered when a thumbnail was clicked from a splitted item
        /// </summary>
        /// <param name="sender">the calling object</param>
        /// <param name="e">related events</param>
        private void SplittedImage_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            try
            {
                // A fresh Image carries the row item as its DataContext so that Image_Tap can be
                // reused. Here the whole image name is the index.
                Image image = new Image();
                int index = Convert.ToInt32(((Image)sender).Name);
                image.DataContext = ((XnaSplittedItem)((Image)sender).DataContext).RowItems[index];
                Image_Tap(image, e);
            }
            catch (FormatException ex)
            {
                DebugUtils.printExceptionToTrace("AlbumPictures::Album_Tap", ex);
            }
            catch (OverflowException ex)
            {
                DebugUtils.printExceptionToTrace("AlbumPictures::Album_Tap", ex);
            }
        }

        /// <summary>
		/// handle to start cast page from sharing indicator control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void sharingIndicator_Tap(object sender, SharingIndicatorEventArgs e)
		{
			model.LaunchNowPlaying();
		}

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            model.SlideShowSave();
        }

        /// <summary>
        /// attach visualstate to manage control state changes
        /// </summary>
        private void ManageVisualStates()
        {
            // manage the scrolling state
            subAlbumScrollViewerGroup = PicturesListsViewModel.GetVisualStateGroup(this.AlbumImageListBox, "ScrollStates");
            if (subAlbumScrollViewerGroup != null)
            {
                // Removing the handler before adding it keeps repeated Loaded events from
                // subscribing it twice.
                subAlbumScrollViewerGroup.CurrentStateChanged -= subAlbumScrollViewerGroup_CurrentStateChanged;
                subAlbumScrollViewerGroup.CurrentStateChanged += subAlbumScrollViewerGroup_CurrentStateChanged;
            }
        }

        /// <summary>
        /// Current statechanged event for the scrollviewer group
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void subAlbumScrollViewerGroup_CurrentStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            // indicates that the user has stopped scrolling trough the ListBox control
            if (e.NewState.Name == "NotScrolling")
            {
                // Loads pictures starting from the first visible item, and only once scrolling has
                // stopped.
                model.LoadVisibleAlbumPictures(PicturesListsViewModel.GetFirstVisibleListboxItemIndex(this.AlbumImageListBox));
            }
        }
	}

    /// <summary>
    /// Same rule as the converter of this name in DlnaApplication.Utils: Visible only for an
    /// existing index whose item has IsBorderVisible set, otherwise Collapsed.
    /// </summary>
    public class ValidateVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //show the item only if the index lies within the row and its border is visible
            try
            {
                int i = System.Convert.ToInt32(parameter);
                ObservableCollection<XnaImageItem> ListOfPhotos = value as ObservableCollection<XnaImageItem>;
                if (ListOfPhotos != null && i < ListOfPhotos.Count)
                {
                    return ListOfPhotos[i].IsBorderVisible ? System.Windows.Visibility.Visible: System.Windows.Visibility.Collapsed;
                }
                return Visibility.Collapsed;
            }
            catch (FormatException ex)
            {
                return Visibility.Collapsed;
            }
            catch (InvalidCastException ex)
            {
                return Visibility.Collapsed;
            }
        
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }


    /// <summary>
    /// Returns the album name of the item at the index given as the parameter. Returns null for a
    /// non-numeric parameter, a missing collection, an index past the end or a non-album item.
    /// </summary>
    public class ValidateAlbumName : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                int i = System.Convert.ToInt32(parameter);
                ObservableCollection<XnaImageItem> ListOfPhotos = value as ObservableCollection<XnaImageItem>;
                if (ListOfPhotos != null && i < ListOfPhotos.Count)
                {
                    MediaItemBase.MediaExtendedType type = ListOfPhotos[i].MediaType;
                    MediaItemBase item = ListOfPhotos[i];
                    if (type == MediaItemBase.MediaExtendedType.Album)
                    {
                        XnaAlbumItem album = item as XnaAlbumItem;
                        return album.AlbumName;
                    }
                }
            }
            catch (FormatException ex)
            { }

            return null;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
