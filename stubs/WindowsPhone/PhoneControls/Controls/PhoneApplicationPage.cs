// Stand-in for Microsoft.Phone.Controls.PhoneApplicationPage: a page with its application bar, orientation values and the back key.
using System;
using System.ComponentModel;
using System.Windows.Controls;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation
    {
        None = 0,
        Portrait = 1,
        Landscape = 2,
        PortraitUp = 5,
        PortraitDown = 9,
        LandscapeLeft = 18,
        LandscapeRight = 34
    }

    public enum SupportedPageOrientation
    {
        Portrait = 1,
        Landscape = 2,
        PortraitOrLandscape = 3
    }

    public class PhoneApplicationPage : Page
    {
        public PhoneApplicationPage()
        {
            Orientation = PageOrientation.Portrait;
            SupportedOrientations = SupportedPageOrientation.Portrait;
        }

        /// <summary>The page's bar (set by its XAML or code), else null.</summary>
        public IApplicationBar ApplicationBar { get; set; }

        public PageOrientation Orientation { get; set; }

        public SupportedPageOrientation SupportedOrientations { get; set; }

        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }

        /// <summary>The frame's back key: OnBackKeyPress, then the BackKeyPress event.</summary>
        internal void CallBackKeyPress(CancelEventArgs e)
        {
            OnBackKeyPress(e);
            EventHandler<CancelEventArgs> handler = BackKeyPress;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
