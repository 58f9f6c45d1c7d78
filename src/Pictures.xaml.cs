/*
 * Code-behind for a pivot page that shows pictures in "favorites", "album" and "all" tabs, bound
 * to a PicturesViewModel created in the constructor. On navigation it picks the starting tab from
 * the "pivotIndex" query string and toggles list-item tilt. On back navigation it unhooks its
 * handlers and drops the model. Taps from the row and long-list templates are converted into a new
 * Image carrying the picture item and sent through Image_Tap2. There a waiter thread decides,
 * after a short delay, between quick sharing on a double tap and playing the content in the
 * current category. Group-view animations and a year-month date converter complete the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using DlnaApplication.L10n;
using DlnaApplication.Utils;
using DlnaApplication.ViewModel.Classes;
using DlnaApplication.View.Controls;
using DlnaApplication.Model;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Data;

namespace DlnaApplication
{
    public partial class Pictures : DlnaPhoneApplicationPage
    {
        /// <summary>
        /// Created in the constructor and set to null in OnNavigatedFrom on back navigation, so
        /// handlers that run after that point would find no model.
        /// </summary>
        private PicturesViewModel model = null;
        /// <summary>
        /// Starts true and is set true again by OnBackKeyPress. OnNavigatedTo applies the
        /// query-string tab only while it is true and then clears it, so later returns to the page
        /// keep the tab the user left on.
        /// </summary>
        private bool switchPivot = true;
        /// <summary>
        /// Written by Image_DoubleTap on the UI thread, and read and cleared by the waiter thread
        /// in Image_Tap2 once its delay ends.
        /// </summary>
        private bool doubletap = false;
        /// <summary>
        /// Selector whose group view was last opened. GroupViewClosing scrolls it, and
        /// _swivelHide_Completed closes its group view and clears it.
        /// </summary>
        private LongListSelector currentSelector;
        private VisualStateGroup albumScrollViewerGroup;
        /// <summary>
        /// At most one waiter thread is started at a time; Image_Tap2 starts no new one while this
        /// one is alive.
        /// </summary>
        private Thread tapThread;
        public Pictures()
        {
            InitializeComponent();
            this.model = new PicturesViewModel(this);

            // Removing before adding guarantees a single subscription to Loaded.
            this.Loaded -= Pictures_Loaded;
            this.Loaded += Pictures_Loaded;

            // The indicator binds to the DMR singleton's sharing status rather than to the page
            // model.
            this.sharingIndicator.DataContext = Model.DMR.instance.SharingStatus;

            this.DataContext = this.model;
            this.PicturePivot.SelectionChanged -= this.PicturePivot_SelectionChanged;
            this.PicturePivot.SelectionChanged += this.PicturePivot_SelectionChanged;
        }

        private void Pictures_Loaded(object sender, RoutedEventArgs e)
        {
            this.model.ViewLoaded();

            // Runs on Loaded so that AlbumImageListBox has a visual tree in which to look up its
            // "ScrollStates" group.
            this.VisualStateGroupManage();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            this.model.ViewOnNavigatedTo(null, e);

            // Change selected pivot item, based on selection in Main page and back navigation
            int selectedPivotItem = 0;
            bool selection = false;
            // The QueryString indexer throws if the key is absent, so callers must always pass
            // pivotIndex. For example, "pivotIndex=2" selects the third tab, while a non-numeric
            // value leaves the selection false and the tab unchanged.
            string pivotIndex = this.NavigationContext.QueryString["pivotIndex"];
            if (pivotIndex.Length > 0)
            {
                selection = Int32.TryParse(pivotIndex, out selectedPivotItem);
            }

            // Need to check field set in events that might trigger the selection change events
            if (switchPivot == true)
            {
                if (selection == true)
                {
                    PicturePivot.SelectedIndex = selectedPivotItem;
                }

                this.switchPivot = false;
            }
            // This can be done only when navigated TO it from other pages!
            // (Too time-taking operation in case of subsequent backwards navigation)
            if (e.IsNavigationInitiator == false)
            {
                this.model.validateLibrary();
            }

            // ListBoxItem is taken out of the tiltable types while this page is shown and added
            // back in OnNavigatedFrom, so only this page's list items lose the tilt effect.
            Microsoft.Phone.Controls.TiltEffect.TiltableItems.Remove(typeof(ListBoxItem));
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            this.model.ViewOnNavigatedFrom(e);

            Microsoft.Phone.Controls.TiltEffect.TiltableItems.Add(typeof(ListBoxItem));

            // A back navigation removes the page from the back stack. Handlers, data contexts and
            // the model are therefore released here, and the model stays null afterward.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                // Cleanup references so that we don't leak XNA stuff
                if (this.model != null)
                {
                    this.model.CleanReferences();
                }

                if (this.PicturePivot != null)
                {
                    this.PicturePivot.SelectionChanged -= this.PicturePivot_SelectionChanged;
                }

                this.Loaded -= this.Pictures_Loaded;

                if (this.albumScrollViewerGroup != null)
                {
                    this.albumScrollViewerGroup.CurrentStateChanged -= this.albumScrollViewerGroup_CurrentStateChanged;
                }

                this.DataContext = null;

                if (this.sharingIndicator != null)
                {
                    this.sharingIndicator.CleanReferences();
                    this.sharingIndicator.DataContext = null;
                }

                this.model = null;
            }
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);

            // Re-arms switchPivot so that the next OnNavigatedTo applies the query-string tab
            // again.
            this.switchPivot = true;

            this.model.StopAllWorks();
        }

        private void Image_Tap2(object sender, GestureEventArgs e)
        {
            // The sender may be a real template Image or the new Image built by OnRowImageTap or
            // OnSelectorImageTap; in both cases its DataContext holds the picture item. Items with
            // MediaId 0 are not launched.
            XnaImageItem image = (XnaImageItem)((Image)sender).DataContext;
            if (image != null && image.MediaId != 0)
            {
                if (tapThread == null || tapThread.IsAlive == false)
                {
                    this.tapThread = new Thread((ThreadStart)delegate
                    {
                        try
                        {
                            // The waiter thread, not the UI thread, sleeps for 350 ms, leaving
                            // that window for Image_DoubleTap to set doubletap.
                            Thread.Sleep(350);
                        }
                        catch (ArgumentOutOfRangeException) { }
                        finally
                        {
                            if (doubletap)
                            {
                                doubletap = false;
                                // Both outcomes are marshalled back to the UI thread with
                                // BeginInvoke, and each re-reads the sender's DataContext at that
                                // moment.
                                this.Dispatcher.BeginInvoke(() =>
                                    {
                                        XnaImageItem imgItem = ((Image)sender).DataContext as XnaImageItem;
                                        this.model.QuickShare(imgItem);
                                    });
                            }
                            else
                            {
                                this.Dispatcher.BeginInvoke(() =>
                                    {
                                        Launch_PictureShare((MediaItemBase)((Image)sender).DataContext);
                                    });
                            }
                        }
                    });

                    tapThread.Name = "waiter";
                    tapThread.Start();
                    return;
                }
            }

            // Reached when the item is null, when it has MediaId 0, or when a waiter is still
            // alive. The flag is cleared so a stale double tap is not applied later.
            doubletap = false;
        }

        /// <summary>
        /// Maps the selected PivotItem's Name as follows: "favorites" gives Favorites, "album"
        /// gives Albums and "all" gives All. Any other name, or a selected item that is not a
        /// PivotItem, yields None.
        /// </summary>
        public PicturesViewModel.Category CurrentCategory()
        {
            PicturesViewModel.Category category = PicturesViewModel.Category.None;
            try
            {
                string selectedPivotItemName = ((PivotItem)PicturePivot.SelectedItem).Name;
                if (selectedPivotItemName.CompareTo("favorites") == 0)
                    category = PicturesViewModel.Category.Favorites;
                else if (selectedPivotItemName.CompareTo("album") == 0)
                    category = PicturesViewModel.Category.Albums;
                else if (selectedPivotItemName.CompareTo("all") == 0)
                    category = PicturesViewModel.Category.All;
            }
            catch (InvalidCastException e)
            {
                DebugUtils.printExceptionToTrace("Pictures::CurrentCategory", e);
            }
            return category;
        }

        private void Launch_PictureShare(DlnaApplication.Model.MediaItemBase  clicked)
        {
            this.model.PlayContent(clicked, this.CurrentCategory());
        }

        private void Image_DoubleTap(object sender, GestureEventArgs e)
        {
            this.doubletap = true;
        }

        /// <summary>
        /// The part of the TextBlock Name before the first '.' is the index into the row's items.
        /// For example, Name "2.title" gives index 2, the third item, which is played directly
        /// without the double-tap wait.
        /// </summary>
        private void Album_Text_Tap(object sender, GestureEventArgs e)
        {
            TextBlock textBlock = (TextBlock)sender;
           
            try  
            {
                int rowIndex = Convert.ToInt32(textBlock.Name.Split('.')[0]);
                XnaSplittedItem source = (XnaSplittedItem)textBlock.DataContext;
                XnaImageItem imgItem = source.RowItems.ElementAt(rowIndex);
                
                Launch_PictureShare(imgItem);
            } 
            catch (FormatException exc) 
            {
                DebugUtils.printExceptionToTrace("Pictures::Album_Tap", exc);
            } 
            catch (OverflowException exc) 
            {
                DebugUtils.printExceptionToTrace("Pictures::Album_Tap", exc);
            }
        }

        /// <summary>
        /// Same indexing as Album_Text_Tap but applied to an Image's Name; it also plays directly,
        /// without the double-tap wait.
        /// </summary>
        private void Album_Tap(object sender, GestureEventArgs e)
        {
            Image image = (Image)sender;
            
            try
            {
                int rowIndex = Convert.ToInt32(image.Name.Split('.')[0]);
                XnaSplittedItem source = (XnaSplittedItem)image.DataContext;
                XnaImageItem imgItem = source.RowItems.ElementAt(rowIndex);

                Launch_PictureShare(imgItem);
            }
            catch (FormatException exc)
            {
                DebugUtils.printExceptionToTrace("Pictures::Album_Tap", exc);
            }
            catch (OverflowException exc)
            {
                DebugUtils.printExceptionToTrace("Pictures::Album_Tap", exc);
            }
        }

        // Event handler for the "now playing" icon
        private void sharingIndicator_Tap(object sender, SharingIndicatorEventArgs e)
        {
            this.model.LaunchNowPlaying();
        }


        // ------------------------ Image tapping in itemstemplates ----------------------------------
        private void OnRowImageTap(object sender, GestureEventArgs e)
        {
            // Image supposed to be sent to the handler
            Image dummyImage = new Image(); 

            try 
            {
                Image imageInRowSource = sender as Image;
                int rowItemIndex = Convert.ToInt32(imageInRowSource.Name);
                XnaSplittedItem source = (XnaSplittedItem)imageInRowSource.DataContext;
                XnaImageItem imgItem = source.RowItems.ElementAt(rowItemIndex);

                dummyImage.DataContext = imgItem;
                Image_Tap2(dummyImage, e);
            }
            catch (FormatException exc)
            {
                DebugUtils.printExceptionToTrace("Pictures::OnRowImageTap", exc);
            }
            catch (OverflowException exc)
            {
                DebugUtils.printExceptionToTrace("Pictures::OnRowImageTap", exc);
            }
            catch (InvalidCastException exc)
            {
                DebugUtils.printExceptionToTrace("Pictures::OnRowImageTap", exc);
            }
            catch(IndexOutOfRangeException exc)
            {
                DebugUtils.printExceptionToTrace("Pictures::OnRowImageTap", exc);
            }            
        }

        // For longlistselector version
        private void OnSelectorImageTap(object sender, GestureEventArgs e)
        {
            // Image supposed to be sent to the handler
            Image dummyImage = new Image(); 

            Image imageInRowSource = sender as Image;

            try
            {
                int rowItemIndex = Convert.ToInt32(imageInRowSource.Name);
                LongListSelector.SplittedItem source = (LongListSelector.SplittedItem)imageInRowSource.DataContext;
                LongListSelector.ItemTuple itemTuple = source.RowItems.ElementAt(rowItemIndex);

                XnaImageItem imgItem = (XnaImageItem)itemTuple.Item;

                dummyImage.DataContext = imgItem;
                Image_Tap2(dummyImage, e);
            }
            catch (FormatException exc)
            {
                DebugUtils.printExceptionToTrace("Pictures::OnSelectorImageTap", exc);
            }
            catch (OverflowException exc)
            {
                DebugUtils.printExceptionToTrace("Pictures::OnSelectorImageTap", exc);
            }
        }
        // ------------------------------------------------------------------------------------------

        // Hooking of pivot-selection change
        private void PicturePivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The "all" tab scrolls to its last group through BeginInvoke, so it runs after the
            // selection change finishes. DoLoadPendingAlbumPictures receives true for every tab
            // except "album".
            PivotItem selectedPivotItem = (PivotItem)PicturePivot.SelectedItem;

            if (selectedPivotItem.Name.Equals("all"))
            {
                // Scroll 'All' selector to last group to bind the last rows
                this.Dispatcher.BeginInvoke(() =>
                    {
                        this.AllImageListBox.GoToLastGroup();
                    });
            }

            // Doin this only when 'Album' tab is active
            PicturesViewModel.DoLoadPendingAlbumPictures(!selectedPivotItem.Name.Equals("album"));
        }

        /// <summary>
        /// May run on every Loaded, so the handler is removed before it is added to keep a single
        /// subscription on the album list's scroll states.
        /// </summary>
        private void VisualStateGroupManage()
        {
            this.albumScrollViewerGroup = PicturesListsViewModel.GetVisualStateGroup(this.AlbumImageListBox, "ScrollStates");
            if (this.albumScrollViewerGroup != null)
            {
                this.albumScrollViewerGroup.CurrentStateChanged -= albumScrollViewerGroup_CurrentStateChanged;
                this.albumScrollViewerGroup.CurrentStateChanged += new EventHandler<VisualStateChangedEventArgs>(albumScrollViewerGroup_CurrentStateChanged);
            }
        }

        private void albumScrollViewerGroup_CurrentStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            // When the album list comes to rest, the index of its first visible item is passed to
            // the model to load the pictures now on screen.
            if (e.NewState.Name == "NotScrolling")
            {
                int index = PicturesListsViewModel.GetFirstVisibleListboxItemIndex(this.AlbumImageListBox);
                this.model.LoadVisibleAlbumPictures(index);
            }
        }

        #region "Grouping Implementation

        /// <summary>
        /// Builds one storyboard that swivels each generated group container's first-child Border
        /// from RotationX -60 to 0 over 85 ms. Containers not yet generated, or without a Border,
        /// are skipped. The Border's Projection must be a PlaneProjection for the target property
        /// to resolve.
        /// </summary>
        private void LongListSelector_GroupViewOpened(object sender, GroupViewOpenedEventArgs e)
        {
            currentSelector = sender as LongListSelector;
            var ease = new QuadraticEase() { EasingMode = EasingMode.EaseOut };
            var storyboard = new Storyboard();
            ItemsControl items = e.ItemsControl;

            foreach (var groupItem in items.Items)
            {
                var container = items.ItemContainerGenerator.ContainerFromItem(groupItem) as UIElement;
                if (container != null)
                {
                    var border = VisualTreeHelper.GetChild(container, 0) as Border;
                    if (border != null)
                    {
                        var rotationAnimation = new DoubleAnimationUsingKeyFrames();
                        var keyFrame1 = new EasingDoubleKeyFrame() { KeyTime = TimeSpan.FromMilliseconds(0), Value = -60, EasingFunction = ease };
                        var keyFrame2 = new EasingDoubleKeyFrame() { KeyTime = TimeSpan.FromMilliseconds(85), Value = 0, EasingFunction = ease };

                        rotationAnimation.KeyFrames.Add(keyFrame1);
                        rotationAnimation.KeyFrames.Add(keyFrame2);
                        Storyboard.SetTargetProperty(rotationAnimation, new PropertyPath(PlaneProjection.RotationXProperty));
                        Storyboard.SetTarget(rotationAnimation, border.Projection);
                        storyboard.Children.Add(rotationAnimation);
                    }
                }
            }

            storyboard.Begin();
        }

        private void LongListSelector_GroupViewClosing(object sender, GroupViewClosingEventArgs e)
        {
            // Cancelling keeps the group view open while the swivel-out animation (0 to 90 degrees
            // over 125 ms) plays. The selected group is scrolled to first, and
            // _swivelHide_Completed closes the view when the animation ends.
            e.Cancel = true;
            if (e.SelectedGroup != null)
            {
                currentSelector.ScrollToGroup(e.SelectedGroup);
            }

            Dispatcher.BeginInvoke(() =>
            {
                var ease = new QuadraticEase() { EasingMode = EasingMode.EaseOut };
                var storyboard = new Storyboard();
                ItemsControl items = e.ItemsControl;

                foreach (var groupItem in items.Items)
                {
                    var container = items.ItemContainerGenerator.ContainerFromItem(groupItem) as UIElement;
                    if (container != null)
                    {
                        var border = VisualTreeHelper.GetChild(container, 0) as Border;
                        if (border != null)
                        {
                            var rotationAnimation = new DoubleAnimationUsingKeyFrames();
                            var keyFrame1 = new EasingDoubleKeyFrame() { KeyTime = TimeSpan.FromMilliseconds(0), Value = 0, EasingFunction = ease };
                            var keyFrame2 = new EasingDoubleKeyFrame() { KeyTime = TimeSpan.FromMilliseconds(125), Value = 90, EasingFunction = ease };

                            rotationAnimation.KeyFrames.Add(keyFrame1);
                            rotationAnimation.KeyFrames.Add(keyFrame2);
                            Storyboard.SetTargetProperty(rotationAnimation, new PropertyPath(PlaneProjection.RotationXProperty));
                            Storyboard.SetTarget(rotationAnimation, border.Projection);
                            storyboard.Children.Add(rotationAnimation);
                        }
                    }
                }

                storyboard.Completed += new EventHandler(_swivelHide_Completed);
                storyboard.Begin();
            });
        }

        /// <summary>
        /// Closes the group view of the selector recorded at open time and clears it; the null
        /// check makes a second completion do nothing.
        /// </summary>
        void _swivelHide_Completed(object sender, EventArgs e)
        {
            if (currentSelector != null)
            {
                currentSelector.CloseGroupView();
                currentSelector = null;
            }
        }


        #endregion
    }

    /// <summary>
    /// Converts an EXIF-style "yyyy:MM:dd hh:mm:ss" string into localized year-month text. For
    /// example, "2011:07:15 10:00:00" gives year 2011 and month 7, which formats as "July 2011" in
    /// en-US. A string that is too short, a non-numeric part, or a month outside 1 to 12 yields the
    /// unknown text instead.
    /// </summary>
    public class DateToStringConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // value is expected to be the string "xxxx:xx:xx xx:xx:xx"
            String inputDate = (String)value;

            String outputDate = AppResources.NwwpDLNAMediaInformationUnknownText;

            try
            {
                // Characters 5 and 6 are the month and characters 0 to 3 are the year, with ':'
                // separators at positions 4 and 7.
                String month = inputDate.Substring(5, 2);
                String year = inputDate.Substring(0, 4);

                int yearAsInt = Int32.Parse(year);
                int monthAsInt = Int32.Parse(month);

                // Need to put into some valid date time structure 
                // for auto-configuring the Year and Month text, 
                // day always 1st of the actual month.
                DateTime parsedDate = new DateTime(yearAsInt, monthAsInt, 1);

                // The "Y" pattern is the culture's year-month format, taken from the current UI
                // culture rather than the culture argument.
                outputDate = parsedDate.ToString("Y", System.Threading.Thread.CurrentThread.CurrentUICulture);
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (System.FormatException)
            {
            }
            catch (OverflowException)
            {
            }

            return outputDate;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // One-way binding only.
            throw new NotSupportedException();
        }
    }
}
