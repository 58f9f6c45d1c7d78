/*
 * Base class for picture list pages that finds and clears the highlight on the last shared item.
 * GetLastSharedItem searches the library that was active when the share started. It first looks
 * for the same object, then falls back to a match on MediaId, so another instance of the same
 * media still resolves. DeHighlightCurrentSharedItem uses it with the last successfully shared
 * item and hides that item's border on the UI thread. Two static helpers walk a list's visual tree
 * to its ScrollViewer: one finds a visual state group, the other estimates the first visible item
 * index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DlnaApplication.L10n;
using DlnaApplication.Model;
using DlnaApplication.Utils;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Media;
using MediaSharing;
using Microsoft.Phone.Tasks;

namespace DlnaApplication.ViewModel.Classes
{
    public abstract class PicturesListsViewModel : MediaListViewModel
    {
        public PicturesListsViewModel(Page parent)
            : base(parent)
        {
        }

        protected override void DeHighlightCurrentSharedItem()
        {
            MediaItemBase lastPlayed = this.GetLastSharedItem(mydmr.SharingStatus.LastSuccessfullyShared);
            if (lastPlayed != null)
            {
                // The border change is queued to the UI thread, because this is reached from
                // renderer events and the share worker.
                Deployment.Current.Dispatcher.BeginInvoke(() => { lastPlayed.IsBorderVisible = false; });
            }
        }

        protected override MediaItemBase GetLastSharedItem(MediaItemBase lastSharedItem)
        {
            MediaItemBase result = null;

            if (lastSharedItem != null)
            {
                uint requestId = lastSharedItem.MediaId;
                // Requires LastNowPlayingLibrary to be set whenever lastSharedItem is non-null.
                // QuickShare sets it before each share.
                MediaLibraryBase library = this.MediaLibrary(mydmr.SharingStatus.LastNowPlayingLibrary.LibraryType);

                if (library != null)
                {
                    if (library.Contains(lastSharedItem))
                    {
                        result = lastSharedItem;
                    }
                    else
                    {
                        // The first item with a matching ID wins. With no match, the result stays
                        // null.
                        foreach (MediaItemBase item in library)
                        {
                            if (item.MediaId == requestId)
                            {
                                result = item;
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }

        public static VisualStateGroup GetVisualStateGroup(DependencyObject element, string name)
        {
            VisualStateGroup result = null;

            // The walk always follows child 0, so every element on the way must have a child. Here
            // a subclass of ScrollViewer also ends the walk.
            while (element != null && !(element is ScrollViewer))
            {
                element = VisualTreeHelper.GetChild(element, 0);
            }

            if (element != null)
            {
                // Visual state groups are read from the ScrollViewer's first child, not from the
                // ScrollViewer itself.
                FrameworkElement firstChild = VisualTreeHelper.GetChild(element, 0) as FrameworkElement;


                if (firstChild != null)
                {
                    IList groups = VisualStateManager.GetVisualStateGroups(firstChild);

                    foreach (VisualStateGroup group in groups)
                    {
                        if (group.Name == name)
                        {
                            result = group;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        public static int GetFirstVisibleListboxItemIndex(ListBox listbox)
        {
            int index = -1;

            DependencyObject o = listbox;

            // This is an exact type comparison, so unlike GetVisualStateGroup a subclass of
            // ScrollViewer does not end the walk.
            while (o != null && o.GetType() != typeof(ScrollViewer))
            {
                o = VisualTreeHelper.GetChild(o, 0);
            }

            ScrollViewer scroll = (ScrollViewer)o;

            if (scroll != null)
            {
                // When all items fit in view there is nothing to scroll: the first one is at the top
                double result = scroll.ScrollableHeight > 0 ? listbox.Items.Count * scroll.VerticalOffset / scroll.ScrollableHeight : 0;

                // For some reason rounding causes some problems so just use a simple hack to get the index
                // that is already in view (even if the very top element is cut off from view)
                if (result < 10)
                {
                    // Convert.ToInt32 rounds to the nearest value, with halves going to the even
                    // number. For example, 40 items, an offset of 2 and a scrollable height of 30
                    // give 2.67, which becomes 3.
                    index = Convert.ToInt32(result);
                }
                else
                {
                    // For values of 10 or more, the result is floored. For example, an offset of
                    // 10 with 40 items and a height of 30 gives 13.33, which becomes 13.
                    index = (int)System.Math.Floor(result);
                }
            }
            return index;
        }
    }
}
