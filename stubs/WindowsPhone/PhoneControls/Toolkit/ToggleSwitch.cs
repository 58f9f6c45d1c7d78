// Stand-in for the Windows Phone Toolkit's ToggleSwitch: RaiseClick() (host/tests) toggles IsChecked, raising Checked/Unchecked, then raises Click.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class ToggleSwitch : ContentControl
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleSwitch), new PropertyMetadata(false));

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(ToggleSwitch), null);

        /// <summary>May be bound (TwoWay): the value is then read from and written to the source. A change raises Checked or Unchecked.</summary>
        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set
            {
                bool? old = IsChecked;
                SetValue(IsCheckedProperty, value);
                if (old != value)
                {
                    Raise(value == true ? Checked : Unchecked);
                }
            }
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public event EventHandler<RoutedEventArgs> Checked;

        public event EventHandler<RoutedEventArgs> Unchecked;

        public event EventHandler<RoutedEventArgs> Click;

        public void RaiseClick()
        {
            IsChecked = IsChecked != true;
            Raise(Click);
        }

        private void Raise(EventHandler<RoutedEventArgs> handler)
        {
            if (handler != null)
            {
                RoutedEventArgs e = new RoutedEventArgs();
                e.OriginalSource = this;
                handler(this, e);
            }
        }
    }
}
