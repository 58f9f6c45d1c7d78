// Stand-in for the Windows Phone Toolkit's ToggleSwitch: RaiseClick() (host/tests) toggles IsChecked, then raises Click.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class ToggleSwitch : ContentControl
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleSwitch), new PropertyMetadata(false));

        /// <summary>May be bound (TwoWay): the value is then read from and written to the source.</summary>
        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(ToggleSwitch), null);

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public event EventHandler<RoutedEventArgs> Click;

        public void RaiseClick()
        {
            IsChecked = IsChecked != true;
            EventHandler<RoutedEventArgs> handler = Click;
            if (handler != null)
            {
                RoutedEventArgs e = new RoutedEventArgs();
                e.OriginalSource = this;
                handler(this, e);
            }
        }
    }
}
