/*
 * Lets the user pick pictures for a slideshow from a pivot of favorites, albums and all pictures,
 * and then save the choice. The page owns a SlideShowPicturesPivotViewModel, which it also sets as
 * its DataContext. OnNavigatedTo reads the slideshow id from the query string and hands it to the
 * view model before any tap can add items. Image taps from row templates and from the long-list
 * selector are unwrapped into a temporary Image whose DataContext is the picked item, then
 * funnelled through Image_Tap2 to SlideShowAdd. Album scrolling drives lazy picture loading, and
 * the long-list group view opens and closes with swivel animations.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Navigation;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using DlnaApplication.Model;
using DlnaApplication.ViewModel.Classes;

using DlnaApplication.L10n;

using Category = DlnaApplication.ViewModel.Classes.PicturesViewModel.Category;
using DlnaApplication.ViewModel.Classes.Slideshow;
using System.Collections.Generic;
using DlnaApplication.View.Controls;

namespace DlnaApplication.View.Pages.SlideShow
{
    public partial class SlideShowPicturesPivot : DlnaPhoneApplicationPage
    {
        /// <summary>
        /// Created in the constructor and also set as the page DataContext, so bindings and the
        /// handlers below share the same view-model state.
        /// </summary>
        private SlideShowPicturesPivotViewModel model;

        /// <summary>
        /// Filled from the slideshowid query parameter. It stays null when the parameter is absent,
        /// and in that case OnNavigatedTo leaves the page.
        /// </summary>
        private string slideshowid;

        /// <summary>
        /// Cached ScrollStates group of the album list, resolved in VisualStateGroupManage.
        /// </summary>
        VisualStateGroup albumScrollViewerGroup;

        public SlideShowPicturesPivot()
        {
            InitializeComponent();

            model = new SlideShowPicturesPivotViewModel(this);

            Loaded += Pictures_Loaded;

            sharingIndicator.DataContext = DMR.instance.SharingStatus;

            DataContext = model;

            PicturePivot.SelectionChanged += PicturePivot_SelectionChanged;

            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).Text = AppResources.NwwpDLNASaveAppBarIconText;

        }

        void Pictures_Loaded(object sender, RoutedEventArgs e)
        {
            model.ViewLoaded();
            // The ScrollStates group is looked up here, after the page has loaded, rather than in
            // the constructor. Loaded can fire again on later visits, which VisualStateGroupManage
            // tolerates.
            VisualStateGroupManage();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The view model gets a null query-string dictionary here; the slideshow id is passed
            // to it separately below.
            model.ViewOnNavigatedTo(null, e);
          
            // Without a slideshowid there is nothing to add pictures to, so the page navigates
            // back and skips the rest, including the TiltEffect change.
            if (!NavigationContext.QueryString.TryGetValue("slideshowid", out slideshowid))
            {
                NavigationService.GoBack();
                return;
            }

            model.SetSlideShowId(slideshowid);

            // IsNavigationInitiator is false when the page is reached from outside the app, such
            // as on returning to it, so only then is the picture library revalidated.
            if (!e.IsNavigationInitiator)
            {
                model.validateLibrary();
            }
            // TiltEffect.TiltableItems is a static list shared by every page. ListBoxItem is
            // removed while this page is shown and added back in OnNavigatedFrom, so the two calls
            // must stay paired.
            TiltEffect.TiltableItems.Remove(typeof(ListBoxItem));
        }



        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            model.ViewOnNavigatedFrom(e);
            // Restores the tilt type removed in OnNavigatedTo.
            TiltEffect.TiltableItems.Add(typeof(ListBoxItem));
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
            // Any work the view model has in progress is stopped when the user backs out of the
            // page.
            model.StopAllWorks();
        }

        private void Image_Tap2(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The hard cast throws InvalidCastException when DataContext is not an XnaImageItem;
            // OnRowImageTap catches that, but OnSelectorImageTap does not.
            XnaImageItem item = (XnaImageItem)(((Image)sender).DataContext);
            // A MediaId of 0 is treated as no media, so such items are never added to the
            // slideshow.
            if (item != null && item.MediaId != 0)
            {

                model.SlideShowAdd(item);
            }
        }

        public Category CurrentCategory()
        {
            // Category.None is returned when the selected pivot item's Name matches none of the
            // three names, or when the selected item is not a PivotItem.
            Category category = Category.None;
            try
            {
                // The mapping is by case-sensitive Name comparison against favorites, album and
                // all.
                string name = ((PivotItem)PicturePivot.SelectedItem).Name;
                if (name.CompareTo("favorites") == 0)
                {
                    category = Category.Favorites;
                }
                else if (name.CompareTo("album") == 0)
                {
                    category = Category.Albums;
                }
                else if (name.CompareTo("all") == 0)
                {
                    category = Category.All;
                }
            }
            catch (InvalidCastException ex)
            {
                Utils.DebugUtils.printExceptionToTrace("Pictures::CurrentCategory", ex);
            }
            return category;
        }

        private void Album_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Image image = sender as Image;
            try
            {
                // The tile's Name carries its index within the row before the first dot, so a name
                // of 1 gives index 1. Text there that is not a number raises FormatException,
                // which is logged and the tap ignored.
                int rowItemIndex = Convert.ToInt32(image.Name.Split('.')[0]);
                model.OpenAlbum((image.DataContext as XnaSplittedItem).RowItems[rowItemIndex]);
            }
            catch (System.FormatException ex)
            {
                Utils.DebugUtils.printExceptionToTrace("Pictures::Album_Tap", ex);
            }
            catch (System.OverflowException ex)
            {
                Utils.DebugUtils.printExceptionToTrace("Pictures::Album_Tap", ex);
            }
        }

        private void sharingIndicator_Tap(object sender, SharingIndicatorEventArgs e)
        {
            // Tapping the sharing indicator hands off to the view model's now-playing screen.
            model.LaunchNowPlaying();
        }




        private void OnRowImageTap(Object sender, System.Windows.Input.GestureEventArgs e)
        {
            // A throwaway Image carries the picked row item as its DataContext, so the tap can
            // reuse Image_Tap2, which reads the item from its sender.
            Image imageTransfer = new Image();
            try
            {
                Image src = sender as Image;
                // Here the whole Name is the index within the row, so a name of 2 selects
                // RowItems[2].
                int rowItemIndex = Convert.ToInt32(src.Name);
                imageTransfer.DataContext = (src.DataContext as XnaSplittedItem).RowItems[rowItemIndex];

                Image_Tap2(imageTransfer, e);
            }
            catch (System.FormatException ex)
            {
                Utils.DebugUtils.printExceptionToTrace("Pictures::OnRowImageTap", ex);
            }
            catch (System.OverflowException ex)
            {
                Utils.DebugUtils.printExceptionToTrace("Pictures::OnRowImageTap", ex);
            }
            catch (System.InvalidCastException ex)
            {
                Utils.DebugUtils.printExceptionToTrace("Pictures::OnRowImageTap", ex);
            }
            catch (System.IndexOutOfRangeException ex)
            {
                // An index past the row's length is logged and the tap ignored, like the parse and
                // cast failures above.
                Utils.DebugUtils.printExceptionToTrace("Pictures::OnRowImageTap", ex);
            }
        }

        private void OnSelectorImageTap(Object sender, System.Windows.Input.GestureEventArgs e)
        {
            Image imageTransfer = new Image();
            Image src = sender as Image;
            try
            {
                // Same hand-off as OnRowImageTap, but the row comes from the long-list selector
                // and the picked object is the Item wrapped by each row entry; only parse failures
                // are caught here.
                int rowItemIndex = Convert.ToInt32(src.Name);
                imageTransfer.DataContext = (src.DataContext as LongListSelector.SplittedItem).RowItems[rowItemIndex].Item;

                Image_Tap2(imageTransfer, e);
            }
            catch (System.FormatException ex)
            {
                Utils.DebugUtils.printExceptionToTrace("Pictures::OnSelectorImageTap", ex);
            }
            catch (System.OverflowException ex)
            {
                Utils.DebugUtils.printExceptionToTrace("Pictures::OnSelectorImageTap", ex);
            }

        }


        private void PicturePivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Switching to the all pivot scrolls its list to the last group. The cast assumes the
            // selected pivot entry is a PivotItem.
            if (((PivotItem)PicturePivot.SelectedItem).Name.Equals("all"))
            {
                AllImageListBox.GoToLastGroup();
            }
        }
        #region AlbumScrollViewer
        private void VisualStateGroupManage()
        {
            // GetVisualStateGroup may return null; then no handler is attached and scroll stops in
            // the album list go unreported.
            albumScrollViewerGroup = PicturesListsViewModel.GetVisualStateGroup(AlbumImageListBox, "ScrollStates");

            if (albumScrollViewerGroup != null)
            {
                // Unsubscribing first keeps exactly one subscription even when Loaded fires again
                // on a later visit.
                albumScrollViewerGroup.CurrentStateChanged -= albumScrollViewerGroup_CurrentStateChanged;
                albumScrollViewerGroup.CurrentStateChanged += albumScrollViewerGroup_CurrentStateChanged;
            }
        }

        void albumScrollViewerGroup_CurrentStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            // Only the transition into NotScrolling triggers loading, so no pictures are requested
            // while the list is still moving.
            if (e.NewState.Name == "NotScrolling")
            {
                // Loading starts from the index of the first album item currently visible in the
                // list.
                model.LoadVisibleAlbumPictures(PicturesListsViewModel.GetFirstVisibleListboxItemIndex(AlbumImageListBox));
            }
        }
        #endregion


        #region LongListSelectorAnimation

        /// <summary>
        /// Set when a group view opens and cleared when the hide animation completes. Both the
        /// closing handler and _swivelHide_Completed depend on it.
        /// </summary>
        private LongListSelector currentSelector;

        /// <summary>
        /// For every item which is visible to the user, make a "swivel down" animation.
        /// </summary>
        private void LongListSelector_GroupViewOpened(object sender, GroupViewOpenedEventArgs e)
        {
            // Remembered so the closing handler can scroll this selector and the completion
            // handler can close its group view.
            currentSelector = sender as LongListSelector;

            IEasingFunction _cEase;
            // One ease-out quadratic function is shared by every keyframe of this storyboard.
            QuadraticEase _qEase = new QuadraticEase();
            _qEase.EasingMode = EasingMode.EaseOut;
            _cEase = _qEase;

            Storyboard sbShow = new Storyboard();

            ItemsControl icControl = e.ItemsControl;
            foreach (var lstHeader in icControl.Items)
            {
                // ContainerFromItem returns null for headers without a generated container, so
                // only headers that have one are animated.
                UIElement frameworkCurrentItem = icControl.ItemContainerGenerator.ContainerFromItem(lstHeader) as UIElement;
                if (frameworkCurrentItem != null)
                {
                    // Get the border which surrounds the header text.
                    Border xBorder = VisualTreeHelper.GetChild(frameworkCurrentItem, 0) as Border;
                    // The animation targets RotationX on this Border's Projection, so that
                    // projection must be a PlaneProjection.
                    if (xBorder != null)
                    {
                        DoubleAnimationUsingKeyFrames doubleAnim = new DoubleAnimationUsingKeyFrames();

                        #region first keyframe
                        // Each header starts tilted back by 60 degrees around its X axis and
                        // swings flat to 0 within 85 milliseconds.
                        EasingDoubleKeyFrame doubleFirst = new EasingDoubleKeyFrame();
                        doubleFirst.KeyTime = TimeSpan.FromMilliseconds(0);
                        doubleFirst.Value = -60;
                        doubleFirst.EasingFunction = _cEase;
                        #endregion

                        #region second keyframe
                        EasingDoubleKeyFrame doubleSecond = new EasingDoubleKeyFrame();
                        doubleSecond.KeyTime = TimeSpan.FromMilliseconds(85);
                        doubleSecond.Value = 0;
                        doubleSecond.EasingFunction = _cEase;
                        #endregion

                        doubleAnim.KeyFrames.Add(doubleFirst);
                        doubleAnim.KeyFrames.Add(doubleSecond);

                        Storyboard.SetTargetProperty(doubleAnim, new PropertyPath(PlaneProjection.RotationXProperty));
                        Storyboard.SetTarget(doubleAnim, xBorder.Projection);
                        sbShow.Children.Add(doubleAnim);
                    }
                }
            }

            // All headers swivel together because every animation sits in one storyboard started
            // at once.
            sbShow.Begin();
        }

        /// <summary>
        /// For every item which is visible to the user make a "swivel up" animation as soon as the animation has ended, close the GroupView.
        /// </summary>
        private void LongListSelector_GroupViewClosing(object sender, GroupViewClosingEventArgs e)
        {
            // The close is cancelled so the hide animation can play first; the group view is
            // closed for real in _swivelHide_Completed.
            e.Cancel = true;

            if (e.SelectedGroup != null)
            {
                // The list is scrolled to the chosen group while the group view still covers it.
                // When no group is selected, the scroll position is left as is.
                currentSelector.ScrollToGroup(e.SelectedGroup);
            }

            // The hide animation is built on a later dispatcher pass, after this event handler has
            // returned.
            Dispatcher.BeginInvoke(() =>
            {
                IEasingFunction _cEase;
                QuadraticEase _qEase = new QuadraticEase();
                _qEase.EasingMode = EasingMode.EaseOut;
                _cEase = _qEase;

                Storyboard sbHide = new Storyboard();

                ItemsControl icControl = e.ItemsControl;
                foreach (var lstHeader in icControl.Items)
                {
                    UIElement frameworkCurrentItem = icControl.ItemContainerGenerator.ContainerFromItem(lstHeader) as UIElement;
                    if (frameworkCurrentItem != null)
                    {
                        // Get the border which surrounds the header text.
                        Border xBorder = VisualTreeHelper.GetChild(frameworkCurrentItem, 0) as Border;
                        if (xBorder != null)
                        {
                            DoubleAnimationUsingKeyFrames doubleAnim = new DoubleAnimationUsingKeyFrames();

                            #region first keyframe
                            EasingDoubleKeyFrame doubleFirst = new EasingDoubleKeyFrame();
                            doubleFirst.KeyTime = TimeSpan.FromMilliseconds(0);
                            doubleFirst.Value = 0;
                            doubleFirst.EasingFunction = _cEase;
                            #endregion

                            #region second keyframe
                            // Reverse of the opening motion: each header rotates from flat to 90
                            // degrees, edge-on, over 125 milliseconds, slower than the 85 ms
                            // opening.
                            EasingDoubleKeyFrame doubleSecond = new EasingDoubleKeyFrame();
                            doubleSecond.KeyTime = TimeSpan.FromMilliseconds(125);
                            doubleSecond.Value = 90;
                            doubleSecond.EasingFunction = _cEase;
                            #endregion

                            doubleAnim.KeyFrames.Add(doubleFirst);
                            doubleAnim.KeyFrames.Add(doubleSecond);

                            Storyboard.SetTargetProperty(doubleAnim, new PropertyPath(PlaneProjection.RotationXProperty));
                            Storyboard.SetTarget(doubleAnim, xBorder.Projection);
                            sbHide.Children.Add(doubleAnim);
                        }
                    }
                }

                // The group view is closed only once this whole storyboard completes.
                sbHide.Completed += _swivelHide_Completed;

                sbHide.Begin();
            });
        }

        /// <summary>
        /// The way we close the LongListSelector....
        /// </summary>
        private void _swivelHide_Completed(object sender, EventArgs e)
        {
            // The null check makes a completion with no open selector do nothing, and the field is
            // reset so the next open starts fresh.
            if (currentSelector != null)
            {
                currentSelector.CloseGroupView();
                currentSelector = null;
            }
        }
        #endregion


        #region Application Bar

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // Saving is left entirely to the view model.
            model.SlideShowSave();
        }
        #endregion
    }

    /// <summary>
    /// Turns a string that starts with a four-digit year and a two-digit month at index 5 into the
    /// culture's year-month text. Anything it cannot parse becomes the localized unknown text.
    /// </summary>
    public class DateToStringConverter : IValueConverter
    {

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string s = (string)value;
            // result holds the unknown text and is replaced only when every parse step succeeds.
            string result = AppResources.NwwpDLNAMediaInformationUnknownText;
            
            try
            {

                // Characters 5-6 are read as the month and 0-3 as the year, whatever sits at index
                // 4. A string shorter than 7 characters throws ArgumentOutOfRangeException here.
                string month = s.Substring(5, 2);
                string y = s.Substring(0, 4);
                int year = Int32.Parse(y);
                int m = Int32.Parse(month);
                // The day is fixed at 1 because only year and month are shown. A month of 13 or a
                // year of 0 makes the DateTime constructor throw ArgumentOutOfRangeException,
                // which yields the unknown text.
                DateTime date = new DateTime(year, m, 1);
                // The Y format is the year-month pattern of the current UI culture, so the text
                // follows the display language.
                result = date.ToString("Y", System.Threading.Thread.CurrentThread.CurrentUICulture);
            }
            catch (ArgumentOutOfRangeException)
            {
                ; // Catch the exception when string is to short, and simply return the default text.
            }
            catch (ArgumentException)
            {
                ; // Catch the exception when string is to short, and simply return the default text.
            }
            catch (System.FormatException)
            {
                ; // Catch the exception when string is to short, and simply return the default text.
            }
            catch (OverflowException)
            {
                ;
            }

            return result;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter is one-way; converting a value back from the target throws.
            throw new System.NotSupportedException();
        }
    }
}
