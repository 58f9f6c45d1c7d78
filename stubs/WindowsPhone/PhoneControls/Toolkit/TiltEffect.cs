// Stand-in for the Windows Phone Toolkit's TiltEffect: which element types tilt when touched (nothing is drawn, so it only holds them).
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// Unlike the toolkit, this stub has no IsTiltEnabled or SuppressTilt.
    /// </summary>
    public static class TiltEffect
    {
        private static readonly List<Type> tiltableItems = new List<Type> { typeof(ButtonBase), typeof(ListBoxItem) };

        public static IList<Type> TiltableItems
        {
            get { return tiltableItems; }
        }
    }
}
