// Stand-in for Silverlight's System.Windows.Controls.Primitives: ButtonBase (RaiseClick), RangeBase (Value raises ValueChanged), Selector (SelectedIndex/SelectedItem raise SelectionChanged), Popup.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Markup;

namespace System.Windows.Controls.Primitives
{
    /// <summary>
    /// Control primitives reduced to state and events. Clicks come only from RaiseClick. RangeBase
    /// clamps Value in its CLR setter and reports changes through the dependency property callback.
    /// Selector keeps index and item in step and raises SelectionChanged. Popup only holds its
    /// child.
    /// </summary>
    public abstract class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>For the host and tests: a click on the button.</summary>
        public void RaiseClick()
        {
            RoutedEventHandler handler = Click;
            if (handler != null)
            {
                handler(this, new RoutedEventArgs());
            }
        }
    }

    /// <summary>Value is kept within Minimum..Maximum; a change raises ValueChanged.</summary>
    public abstract class RangeBase : Control
    {
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0, OnValuePropertyChanged));

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set
            {
                double v = value;
                // Clamping happens only in this setter. A direct SetValue on ValueProperty, or a
                // later change of Minimum or Maximum, leaves Value as it is, whereas Silverlight
                // coerces Value in those cases too.
                if (Maximum >= Minimum)
                {
                    v = Math.Max(Minimum, Math.Min(Maximum, v));
                }
                SetValue(ValueProperty, v);
            }
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        protected virtual void OnValueChanged(double oldValue, double newValue)
        {
            RoutedPropertyChangedEventHandler<double> handler = ValueChanged;
            if (handler != null)
            {
                handler(this, new RoutedPropertyChangedEventArgs<double>(oldValue, newValue));
            }
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RangeBase)d).OnValueChanged(Convert.ToDouble(e.OldValue), Convert.ToDouble(e.NewValue));
        }
    }

    /// <summary>Single selection: setting SelectedIndex or SelectedItem raises SelectionChanged. An index out of range, or an item not in Items, is ignored.</summary>
    public abstract class Selector : ItemsControl
    {
        private int selectedIndex = -1;
        private object selectedItem;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value < -1 || value >= Items.Count)
                {
                    return;
                }
                Select(value, value == -1 ? null : Items[value]);
            }
        }

        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (value == null)
                {
                    Select(-1, null);
                    return;
                }
                int index = Items.IndexOf(value);
                if (index >= 0)
                {
                    Select(index, value);
                }
            }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            SelectionChangedEventHandler handler = SelectionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (selectedItem == null)
            {
                selectedIndex = -1;
                return;
            }
            int index = Items.IndexOf(selectedItem);
            if (index < 0)
            {
                Select(-1, null);
            }
            else
            {
                selectedIndex = index;
            }
        }

        internal virtual void OnSelectionMoved(object oldItem, object newItem)
        {
        }

        private void Select(int index, object item)
        {
            if (index == selectedIndex && Object.Equals(item, selectedItem))
            {
                return;
            }
            object old = selectedItem;
            selectedIndex = index;
            selectedItem = item;
            OnSelectionMoved(old, item);
            OnSelectionChanged(new SelectionChangedEventArgs(
                old == null ? new object[0] : new object[] { old },
                item == null ? new object[0] : new object[] { item }));
        }
    }

    [ContentProperty("Child")]
    public sealed class Popup : FrameworkElement
    {
        private UIElement child;

        public UIElement Child
        {
            get { return child; }
            set
            {
                UIElement.Adopt(this, child, value);
                child = value;
            }
        }

        /// <summary>
        /// A plain flag: opening the popup shows nothing and raises no Opened or Closed event,
        /// unlike Silverlight.
        /// </summary>
        public bool IsOpen { get; set; }

        public double HorizontalOffset { get; set; }

        public double VerticalOffset { get; set; }

        protected internal override void CollectChildren(List<DependencyObject> children, bool generate)
        {
            if (child != null)
            {
                children.Add(child);
            }
        }
    }
}
