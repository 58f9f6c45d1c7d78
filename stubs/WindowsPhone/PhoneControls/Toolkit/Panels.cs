// Stand-in for the Windows Phone Toolkit's WrapPanel and PerformanceProgressBar: a panel and a progress bar that only hold values.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// Unlike the toolkit's WrapPanel, it has no Orientation, ItemWidth or ItemHeight.
    /// </summary>
    public class WrapPanel : Panel
    {
    }

    public class PerformanceProgressBar : Control
    {
        public static readonly DependencyProperty IsIndeterminateProperty =
            DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(PerformanceProgressBar), null);

        /// <summary>May be bound.</summary>
        public bool IsIndeterminate
        {
            get { return (bool)GetValue(IsIndeterminateProperty); }
            set { SetValue(IsIndeterminateProperty, value); }
        }
    }
}
