// Stand-in for Microsoft.Phone.Controls' Pivot, PivotItem, Panorama and PanoramaItem: item controls that hold their items and selection.
// As on the phone, the first item is selected once there are items; setting SelectedIndex/SelectedItem raises SelectionChanged.
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Microsoft.Phone.Controls
{
    [ContentProperty("Items")]
    public class Pivot : Selector
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(object), typeof(Pivot), null);

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedIndex == -1 && Items.Count > 0)
            {
                SelectedIndex = 0;
            }
        }
    }

    public class PivotItem : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(PivotItem), null);

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
    }

    /// <summary>Holds its items and selection as a Pivot does.</summary>
    public class Panorama : Pivot
    {
    }

    public class PanoramaItem : PivotItem
    {
        public Orientation Orientation { get; set; }
    }
}
