// Stand-in for Silverlight for Windows Phone's System.Windows.Navigation types (NavigationService itself is in PhoneControls): event args, modes, journal entries, the page's query string.
using System;
using System.Collections.Generic;

namespace System.Windows.Navigation
{
    /// <summary>
    /// Navigation event data as immutable holders. The two-argument NavigationEventArgs constructor
    /// assumes a new navigation that this side started, NavigatingCancelEventArgs always reports
    /// itself as the initiator, and NavigationContext turns a null query map into an empty one.
    /// </summary>
    public enum NavigationMode
    {
        New,
        Back,
        Forward
    }

    public sealed class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri)
            : this(content, uri, NavigationMode.New, true)
        {
        }

        public NavigationEventArgs(object content, Uri uri, NavigationMode mode, bool isNavigationInitiator)
        {
            Content = content;
            Uri = uri;
            NavigationMode = mode;
            IsNavigationInitiator = isNavigationInitiator;
        }

        public object Content { get; private set; }

        public Uri Uri { get; private set; }

        public NavigationMode NavigationMode { get; private set; }

        public bool IsNavigationInitiator { get; private set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public sealed class NavigatingCancelEventArgs : EventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode)
        {
            Uri = uri;
            NavigationMode = mode;
            IsNavigationInitiator = true;
        }

        public Uri Uri { get; private set; }

        public NavigationMode NavigationMode { get; private set; }

        public bool IsNavigationInitiator { get; private set; }

        public bool Cancel { get; set; }
    }

    public sealed class JournalEntry : DependencyObject
    {
        public JournalEntry(Uri source)
        {
            Source = source;
        }

        public Uri Source { get; private set; }

        public override string ToString()
        {
            return Source == null ? String.Empty : Source.ToString();
        }
    }

    /// <summary>The page's query string (keys and values unescaped by the frame).</summary>
    public sealed class NavigationContext
    {
        public NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }
}
