// Stand-in for the Windows Phone Toolkit's ContextMenu, ContextMenuService and MenuItem: the menu an element holds (its items see the element's DataContext); MenuItem.RaiseClick() is the user's choice.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class ContextMenu : ItemsControl
    {
        internal void SetOwner(DependencyObject owner)
        {
            SetLogicalParent(this, owner);
        }
    }

    public static class ContextMenuService
    {
        public static readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.RegisterAttached("ContextMenu", typeof(ContextMenu), typeof(ContextMenuService), null);

        public static ContextMenu GetContextMenu(DependencyObject element)
        {
            return (ContextMenu)element.GetValue(ContextMenuProperty);
        }

        /// <summary>Set by the XAML.</summary>
        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
            value.SetOwner(element);
        }
    }

    public class MenuItem : Control
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(MenuItem), null);

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public event RoutedEventHandler Click;

        /// <summary>For the host and tests: the user chooses this item.</summary>
        public void RaiseClick()
        {
            RoutedEventHandler handler = Click;
            if (IsEnabled && handler != null)
            {
                RoutedEventArgs e = new RoutedEventArgs();
                e.OriginalSource = this;
                handler(this, e);
            }
        }
    }
}
