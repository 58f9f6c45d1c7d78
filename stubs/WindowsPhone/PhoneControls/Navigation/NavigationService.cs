// Stand-in for System.Windows.Navigation.NavigationService: a page's view of the frame that shows it.
using System;
using System.Collections.Generic;
using Microsoft.Phone.Controls;

namespace System.Windows.Navigation
{
    public sealed class NavigationService
    {
        private readonly PhoneApplicationFrame frame;

        internal NavigationService(PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public Uri CurrentSource
        {
            get { return frame.CurrentSource; }
        }

        /// <summary>The pages to go back to, most recent first.</summary>
        public IEnumerable<JournalEntry> BackStack
        {
            get { return frame.BackStack; }
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }

        public void GoBack()
        {
            frame.GoBack();
        }

        public JournalEntry RemoveBackEntry()
        {
            return frame.RemoveBackEntry();
        }
    }
}
