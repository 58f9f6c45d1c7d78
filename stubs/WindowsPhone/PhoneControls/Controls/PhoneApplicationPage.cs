// Stand-in for Microsoft.Phone.Controls.PhoneApplicationPage: a page with its application bar, orientation values and the back key.
using System;
using System.ComponentModel;
using System.Windows.Controls;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation
    {
        Portrait
    }

    public enum SupportedPageOrientation
    {
        Portrait
    }

    public class PhoneApplicationPage : Page
    {
        /// <summary>The page's bar (set by its XAML or code), else null.</summary>
        public IApplicationBar ApplicationBar { get; set; }

        public PageOrientation Orientation { get; set; }

        public SupportedPageOrientation SupportedOrientations { get; set; }

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }

        internal void CallBackKeyPress(CancelEventArgs e)
        {
            OnBackKeyPress(e);
        }
    }
}
