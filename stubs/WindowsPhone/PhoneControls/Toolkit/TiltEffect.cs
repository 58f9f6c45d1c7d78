// Stand-in for the Windows Phone Toolkit's TiltEffect: which elements tilt when touched (nothing is drawn, so it only holds values).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Microsoft.Phone.Controls
{
    public static class TiltEffect
    {
        public static readonly DependencyProperty IsTiltEnabledProperty =
            DependencyProperty.RegisterAttached("IsTiltEnabled", typeof(bool), typeof(TiltEffect), null);

        private static readonly List<Type> tiltableItems = new List<Type> { typeof(ButtonBase), typeof(ListBoxItem) };

        /// <summary>The element types that tilt.</summary>
        public static IList<Type> TiltableItems
        {
            get { return tiltableItems; }
        }

        public static bool GetIsTiltEnabled(DependencyObject source)
        {
            return (bool)source.GetValue(IsTiltEnabledProperty);
        }

        public static void SetIsTiltEnabled(DependencyObject source, bool value)
        {
            source.SetValue(IsTiltEnabledProperty, value);
        }
    }
}
