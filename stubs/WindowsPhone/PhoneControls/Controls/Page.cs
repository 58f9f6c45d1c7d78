// Stand-in for System.Windows.Controls.Page (Silverlight navigation): a user control the frame shows, with its NavigationService and NavigationContext.
// It sits here, not in Silverlight, because its NavigationService (the frame's) is in this assembly.
using System;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public class Page : UserControl
    {
        /// <summary>The frame's navigation service; null until the frame shows the page.</summary>
        public NavigationService NavigationService { get; internal set; }

        /// <summary>The query string of the URI the page was opened with; null until the frame shows the page.</summary>
        public NavigationContext NavigationContext { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        internal void CallNavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void CallNavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }

        internal void CallNavigatingFrom(NavigatingCancelEventArgs e)
        {
            OnNavigatingFrom(e);
        }
    }
}
