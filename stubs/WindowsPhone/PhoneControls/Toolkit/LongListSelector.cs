// Stand-in for the (customised) Windows Phone Toolkit LongListSelector: a grouped list's source, templates and group-view events. No layout, so
// scrolling (ScrollToGroup, GoToLastGroup) and the group view (CloseGroupView) change nothing. SplittedItem/ItemTuple are the rows its item template shows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class LongListSelector : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(LongListSelector), null);

        /// <summary>The groups (each an IEnumerable of items); may be bound.</summary>
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate { get; set; }

        public DataTemplate GroupHeaderTemplate { get; set; }

        public DataTemplate GroupItemTemplate { get; set; }

        public event EventHandler<GroupViewOpenedEventArgs> GroupViewOpened;

        public event EventHandler<GroupViewClosingEventArgs> GroupViewClosing;

        public void ScrollToGroup(object group)
        {
        }

        public void GoToLastGroup()
        {
        }

        public void CloseGroupView()
        {
        }

        public class ItemTuple
        {
            public object Item { get; set; }
        }

        public class SplittedItem
        {
            public IList<ItemTuple> RowItems { get; set; }
        }
    }

    public class GroupViewOpenedEventArgs : EventArgs
    {
        public ItemsControl ItemsControl { get; set; }
    }

    public class GroupViewClosingEventArgs : CancelEventArgs
    {
        public ItemsControl ItemsControl { get; set; }

        public object SelectedGroup { get; set; }
    }
}
