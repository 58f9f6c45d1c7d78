// Stand-in for Microsoft.Phone.Controls.PhoneApplicationFrame: the phone's page navigation. A page URI's path (without case) names
// an embedded XAML; its root x:Class is the page type, created from Application.Current's assembly. Navigation runs on the UI thread.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Resources;
using System.Xml;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly NavigationService service;
        private readonly List<Visit> backStack = new List<Visit>();
        private Uri currentSource;

        /// <summary>A page left by a forward navigation, kept to go back to.</summary>
        private sealed class Visit
        {
            public JournalEntry Entry;
            public Page Page;
        }

        public PhoneApplicationFrame()
        {
            service = new NavigationService(this);
        }

        /// <summary>The URI of the page shown, as it was navigated to (query string included).</summary>
        public Uri CurrentSource
        {
            get { lock (backStack) { return currentSource; } }
        }

        private bool CanGoBack
        {
            get { lock (backStack) { return backStack.Count > 0; } }
        }

        /// <summary>The pages to go back to, most recent first.</summary>
        public IEnumerable<JournalEntry> BackStack
        {
            get
            {
                List<JournalEntry> entries = new List<JournalEntry>();
                lock (backStack)
                {
                    for (int i = backStack.Count - 1; i >= 0; i--)
                    {
                        entries.Add(backStack[i].Entry);
                    }
                }
                return entries;
            }
        }

        /// <summary>
        /// Navigated is the only frame event here; the phone's frame also raises Navigating,
        /// NavigationFailed and NavigationStopped.
        /// </summary>
        public event NavigatedEventHandler Navigated;

        /// <summary>Queues the navigation on the UI thread.</summary>
        public bool Navigate(Uri source)
        {
            // This is always true here, and the URI is not checked until the queued navigation
            // runs; a missing XAML then throws on the UI thread, where the phone's frame raises
            // NavigationFailed.
            Dispatcher.BeginInvoke(delegate { Show(source, NavigationMode.New); });
            return true;
        }

        /// <summary>Queues a return to the most recent page of the back stack.</summary>
        public void GoBack()
        {
            if (!CanGoBack)
            {
                throw new InvalidOperationException("There is no page to go back to.");
            }
            Dispatcher.BeginInvoke(delegate
            {
                Visit last = null;
                lock (backStack)
                {
                    if (backStack.Count > 0)
                    {
                        last = backStack[backStack.Count - 1];
                    }
                }
                if (last != null)
                {
                    Show(last.Entry.Source, NavigationMode.Back);
                }
            });
        }

        /// <summary>Removes the most recent entry of the back stack.</summary>
        public JournalEntry RemoveBackEntry()
        {
            lock (backStack)
            {
                if (backStack.Count == 0)
                {
                    throw new InvalidOperationException("The back stack is empty.");
                }
                Visit visit = backStack[backStack.Count - 1];
                backStack.RemoveAt(backStack.Count - 1);
                return visit.Entry;
            }
        }

        /// <summary>For the host and tests: the hardware back key. The page may cancel; else the frame goes back (on the first page nothing happens).</summary>
        public void RaiseBackKeyPress()
        {
            Dispatcher.Invoke(delegate
            {
                CancelEventArgs e = new CancelEventArgs();
                PhoneApplicationPage page = Content as PhoneApplicationPage;
                if (page != null)
                {
                    page.CallBackKeyPress(e);
                }
                // With an empty back stack the app keeps running here, while the phone ends the
                // app when the back key is pressed on its first page.
                if (!e.Cancel && CanGoBack)
                {
                    GoBack();
                }
            });
        }

        private void Show(Uri source, NavigationMode mode)
        {
            Page oldPage = Content as Page;
            NavigatingCancelEventArgs navigating = new NavigatingCancelEventArgs(source, mode);
            if (oldPage != null)
            {
                oldPage.CallNavigatingFrom(navigating);
            }
            if (navigating.Cancel)
            {
                return;
            }

            Page page;
            if (mode == NavigationMode.Back)
            {
                lock (backStack)
                {
                    if (backStack.Count == 0)
                    {
                        return;
                    }
                    page = backStack[backStack.Count - 1].Page;
                    backStack.RemoveAt(backStack.Count - 1);
                }
            }
            else
            {
                page = CreatePage(source);
            }
            page.NavigationService = service;
            if (mode != NavigationMode.Back || page.NavigationContext == null)
            {
                // Going back keeps the page's own query string (the code removes handled keys from it).
                page.NavigationContext = new NavigationContext(ParseQuery(source));
            }

            NavigationEventArgs e = new NavigationEventArgs(page, source, mode, true);
            if (oldPage != null)
            {
                oldPage.CallNavigatedFrom(e);
            }
            lock (backStack)
            {
                if (mode == NavigationMode.New && oldPage != null)
                {
                    Visit visit = new Visit();
                    visit.Entry = new JournalEntry(currentSource);
                    visit.Page = oldPage;
                    backStack.Add(visit);
                }
                currentSource = source;
            }
            Content = page;
            if (oldPage != null)
            {
                oldPage.RaiseUnloaded();
            }
            NavigatedEventHandler navigated = Navigated;
            if (navigated != null)
            {
                navigated(this, e);
            }
            page.CallNavigatedTo(e);
            page.RaiseLoaded();
        }

        private static Page CreatePage(Uri source)
        {
            string path = source.OriginalString.Split('?')[0];
            StreamResourceInfo info = Application.GetResourceStream(new Uri(path, UriKind.Relative));
            if (info == null)
            {
                throw new InvalidOperationException("No XAML was found at the location '" + path + "'.");
            }
            string className;
            using (Stream stream = info.Stream)
            using (XmlReader reader = XmlReader.Create(stream))
            {
                reader.MoveToContent();
                className = reader.GetAttribute("Class", "http://schemas.microsoft.com/winfx/2006/xaml");
            }
            Type type = Application.Current.GetType().Assembly.GetType(className, true);
            try
            {
                return (Page)Activator.CreateInstance(type);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        /// <summary>The query string's keys and values, unescaped.</summary>
        private static IDictionary<string, string> ParseQuery(Uri source)
        {
            Dictionary<string, string> query = new Dictionary<string, string>();
            string[] parts = source.OriginalString.Split(new char[] { '?' }, 2);
            foreach (string pair in parts.Length > 1 ? parts[1].Split('&') : new string[0])
            {
                if (pair.Length > 0)
                {
                    string[] kv = pair.Split(new char[] { '=' }, 2);
                    query[Uri.UnescapeDataString(kv[0])] = Uri.UnescapeDataString(kv.Length > 1 ? kv[1] : "");
                }
            }
            return query;
        }
    }
}
