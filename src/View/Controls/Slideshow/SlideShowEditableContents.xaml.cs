/*
 * Shows the thumbnails of one slideshow in a list box and lets the user move or delete an item
 * with a hold followed by a tap. Setting SlideShowId, or calling RefreshUI, makes the view model
 * reload the slideshow's library and bind it as the list box's items. A hold on a thumbnail
 * records its ordinal and container as the pending selection and pushes the first four containers
 * down. A later tap on another thumbnail moves the held item to that ordinal, and a tap on the
 * delete icon removes it. ExitSelectionState clears the pending selection and the offsets after a
 * move or delete, or when the list box loses focus. The view model is created in the constructor
 * and is disposed with the control.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DlnaApplication.Model;
using DlnaApplication.ViewModel.Classes;

namespace DlnaApplication.View.Controls.Slideshow
{
    public partial class SlideShowEditableContents:UserControl,IDisposable
    {
        /// <summary>
        /// Property metadata must hold a default of the registered type. A uint constant is used
        /// here because the literal 0 would box as an int.
        /// </summary>
        private const uint Zero = 0;

        #region HoldingVariables

        private readonly SlideShowEditableContentsViewModel _vm;
        /// <summary>
        /// A non-null value marks the hold selection state. Tap and delete handlers act on the held
        /// item only while this is set.
        /// </summary>
        private ListBoxItem _selectedItem;
        /// <summary>
        /// The ordinal of the held thumbnail, used as the source for Reorder and DeleteItem.
        /// ExitSelectionState does not reset it, so only _selectedItem tells whether it is current.
        /// </summary>
        private uint _selectedOrdinal;
        #endregion

        #region Constructor

        public SlideShowEditableContents()
        {
            InitializeComponent();
            _vm = new SlideShowEditableContentsViewModel(this);
        }
        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty SlideShowIdProperty =
            DependencyProperty.Register("SlideShowId", typeof(uint), typeof(SlideShowEditableContents), new PropertyMetadata(Zero, OnSlideShowIdChanged));

        #endregion

        #region Public Properties
        /// <summary>
        /// Get or set the id of the displayed slideshow.
        /// </summary>
        public uint SlideShowId
        {
            get { return (uint)GetValue(SlideShowIdProperty); }
            set { SetValue(SlideShowIdProperty, value); }
        }

        #endregion

        #region Property Changed Static Methods

        /// <summary>
        /// Called when the SlideShowId property has changed.
        /// </summary>
        /// <param name="o">The originating object.</param>
        /// <param name="e">The parameters associated with the event.</param>
        private static void OnSlideShowIdChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var me = o as SlideShowEditableContents;
            if (me != null)
            {
                // The cast relies on the property being registered as uint. The new id is used
                // directly, so the list is rebound for it.
                me._vm.RefreshLibrary((uint)e.NewValue);
            }
        }

        #endregion

        #region Public Methods

        public void RefreshUI()
        {
            _vm.RefreshLibrary(SlideShowId);
            SlideShowThumbnailListBox.SelectAll();
            dummy.Focus();
        }
        #endregion

        #region Event Handlers

        private void OnThumbnailDoubleTap(object sender, GestureEventArgs e)
        {
            var target = sender as Image;
            if(target != null)
            {
                var thumbnail = target.DataContext as MediaShareMediaItem;
                if(thumbnail != null)
                {
                }
            }
        }

        private void OnThumbnailTap(object sender, GestureEventArgs e)
        {
            var target = sender as Image;
            if(target != null)
            {
                var thumbnail = target.DataContext as MediaShareMediaItem;
                if(thumbnail != null)
                {
                    if(_selectedItem != null)
                    {
                        // If the same thumbnail is held and then tapped, the selection is
                        // cancelled without a move. For example, a hold on ordinal 2 followed by a
                        // tap on ordinal 5 calls Reorder(2, 5), then reloads the list.
                        if(thumbnail.Ordinal != _selectedOrdinal)
                        {
                            _vm.Reorder(_selectedOrdinal, thumbnail.Ordinal);
                            _vm.RefreshLibrary(SlideShowId);
                        }
                        ExitSelectionState();
                    }
                    SlideShowThumbnailListBox.SelectAll();
                    dummy.Focus();
                }
            }
        }

        private void OnThumbnailHold(object sender, GestureEventArgs e)
        {
            var target = sender as Image;
            if(target != null)
            {
                var thumbnail = target.DataContext as MediaShareMediaItem;
                if(thumbnail !=null)
                {
                    // Counts the bound items so the held ordinal can be checked as a container
                    // index.
                    var count = (from item in SlideShowThumbnailListBox.Items
                                select item).Count();
                    _selectedOrdinal = thumbnail.Ordinal;
                    // The ordinal is used directly as the list box index, so this assumes ordinals
                    // run 0..count-1 in display order. An ordinal at or past the count leaves the
                    // control out of selection state.
                    if (_selectedOrdinal < count)
                    {
                        // ContainerFromIndex returns null for an item without a generated
                        // container, and then no selection state is entered.
                        _selectedItem = SlideShowThumbnailListBox.ItemContainerGenerator.ContainerFromIndex((int)_selectedOrdinal) as ListBoxItem;
                        if (_selectedItem != null)
                        {
                            // Deselects every generated container and gives the first four a top
                            // margin of 14 (7*2). ExitSelectionState sets the margin of these same
                            // four back to zero.
                            for (int i = 0; i < count; i++)
                            {
                                var temp = SlideShowThumbnailListBox.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                                if (temp != null)
                                {
                                    temp.IsSelected = false;
                                    if (i < 4)
                                        temp.SetValue(FrameworkElement.MarginProperty, new Thickness(0,7*2,0,0));
                                }
                            }

                            _selectedItem.IsSelected = true;
                            _selectedItem.Focus();
                        }
                    }
                }
            }
        }

        private void DeleteIconTap(object sender, GestureEventArgs e)
        {
             // Only acts while an item is held; otherwise the tap does nothing.
             if(_selectedItem !=null)
             {
                 _vm.DeleteItem(_selectedOrdinal);
                 _vm.RefreshLibrary(SlideShowId);
                 ExitSelectionState();
             }
        }

        private void ControlLoaded(object sender, RoutedEventArgs e)
        {
            SlideShowThumbnailListBox.SelectAll();
        }

        private void SlideShowThumbnailListBoxLostFocus(object sender, RoutedEventArgs e)
        {
            ExitSelectionState();
        }

        #endregion

        #region Helper Methods
        
        /// <summary>
        /// Clearing _selectedItem is what ends the selection state. The margin loop mirrors the one
        /// in OnThumbnailHold, bounded by both the item count and four.
        /// </summary>
        private void ExitSelectionState()
        {
            _selectedItem = null;
            SlideShowThumbnailListBox.SelectAll();
            dummy.Focus();

            var count = (from item in SlideShowThumbnailListBox.Items
                         select item).Count();
            for(int i=0;i< count && i < 4;i++)
            {
                var temp = SlideShowThumbnailListBox.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                if (temp != null)
                {
                    temp.SetValue(FrameworkElement.MarginProperty, new Thickness(0));
                }
            }
        }
        #endregion

        private void SlideShowThumbnailListBoxTap(object sender, GestureEventArgs e)
        {
            dummy.Focus();
        }
        #region IDisposable Implementation
        /// <summary>
        /// Disposes the view model, which in turn disposes its database and library.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if(disposing && _vm !=null)
            {
                _vm.Dispose();
            }
        }
        #endregion
    }
}
