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

        /// <summary>One item of a row, with the group it belongs to.</summary>
        public class ItemTuple
        {
            public ItemTuple(object group, object item)
            {
                Group = group;
                Item = item;
            }

            public object Group { get; private set; }

            public object Item { get; private set; }
        }

        /// <summary>A row of items shown by one item template.</summary>
        public class SplittedItem
        {
            public SplittedItem(IList<ItemTuple> rowItems)
            {
                RowItems = rowItems;
            }

            public IList<ItemTuple> RowItems { get; private set; }
        }
    }

    public class GroupViewOpenedEventArgs : EventArgs
    {
        public GroupViewOpenedEventArgs(ItemsControl itemsControl)
        {
            ItemsControl = itemsControl;
        }

        public ItemsControl ItemsControl { get; private set; }
    }

    public class GroupViewClosingEventArgs : CancelEventArgs
    {
        public GroupViewClosingEventArgs(ItemsControl itemsControl, object selectedGroup)
        {
            ItemsControl = itemsControl;
            SelectedGroup = selectedGroup;
        }

        public ItemsControl ItemsControl { get; private set; }

        public object SelectedGroup { get; private set; }
    }
}
