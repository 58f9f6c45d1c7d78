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
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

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
            get
            {
                lock (backStack)
                {
                    return currentSource;
                }
            }
        }

        public Uri Source
        {
            get { return CurrentSource; }
            set { Navigate(value); }
        }

        public bool CanGoBack
        {
            get
            {
                lock (backStack)
                {
                    return backStack.Count > 0;
                }
            }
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

        public event NavigatingCancelEventHandler Navigating;

        public event NavigatedEventHandler Navigated;

        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>For the host: the back key was pressed on the first page, so the phone would close the app.</summary>
        public event EventHandler ExitRequested;

        /// <summary>Queues the navigation on the UI thread.</summary>
        public bool Navigate(Uri source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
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
                Uri source = null;
                lock (backStack)
                {
                    if (backStack.Count > 0)
                    {
                        source = backStack[backStack.Count - 1].Entry.Source;
                    }
                }
                if (source != null)
                {
                    Show(source, NavigationMode.Back);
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

        /// <summary>For the host and tests: the hardware back key. The page may cancel; else the frame goes back, or raises ExitRequested on the first page.</summary>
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
                if (e.Cancel)
                {
                    return;
                }
                if (CanGoBack)
                {
                    GoBack();
                }
                else
                {
                    EventHandler handler = ExitRequested;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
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
            NavigatingCancelEventHandler navigatingHandler = Navigating;
            if (!navigating.Cancel && navigatingHandler != null)
            {
                navigatingHandler(this, navigating);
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
                try
                {
                    page = CreatePage(source);
                }
                catch (Exception ex)
                {
                    Fail(source, ex);
                    return;
                }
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
            NavigatedEventHandler navigatedHandler = Navigated;
            if (navigatedHandler != null)
            {
                navigatedHandler(this, e);
            }
            try
            {
                page.CallNavigatedTo(e);
            }
            catch (Exception ex)
            {
                Fail(source, ex);
                return;
            }
            page.RaiseLoaded();
        }

        /// <summary>Raises NavigationFailed; the exception goes on to the dispatcher unless a handler set Handled.</summary>
        private void Fail(Uri source, Exception ex)
        {
            NavigationFailedEventHandler handler = NavigationFailed;
            if (handler != null)
            {
                NavigationFailedEventArgs e = new NavigationFailedEventArgs(source, ex);
                handler(this, e);
                if (e.Handled)
                {
                    return;
                }
            }
            ExceptionDispatchInfo.Capture(ex).Throw();
        }

        private static Page CreatePage(Uri source)
        {
            string path = PathOf(source);
            StreamResourceInfo info = Application.GetResourceStream(new Uri(path, UriKind.Relative));
            if (info == null)
            {
                throw new InvalidOperationException("No XAML was found at the location '" + path + "'.");
            }
            string className;
            using (Stream stream = info.Stream)
            {
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    reader.MoveToContent();
                    className = reader.GetAttribute("Class", XamlNamespace);
                }
            }
            if (String.IsNullOrEmpty(className))
            {
                throw new InvalidOperationException("The XAML at '" + path + "' names no x:Class.");
            }
            Assembly assembly = Application.Current != null ? Application.Current.GetType().Assembly : Assembly.GetEntryAssembly();
            Type type = assembly.GetType(className, false);
            if (type == null)
            {
                throw new InvalidOperationException("The page class " + className + " of '" + path + "' is not in " + assembly.GetName().Name + ".");
            }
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

        private static string PathOf(Uri source)
        {
            string text = source.OriginalString;
            int query = text.IndexOf('?');
            return query < 0 ? text : text.Substring(0, query);
        }

        private static IDictionary<string, string> ParseQuery(Uri source)
        {
            Dictionary<string, string> query = new Dictionary<string, string>();
            string text = source.OriginalString;
            int start = text.IndexOf('?');
            if (start < 0)
            {
                return query;
            }
            foreach (string pair in text.Substring(start + 1).Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                int equals = pair.IndexOf('=');
                string key = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? "" : pair.Substring(equals + 1);
                query[Uri.UnescapeDataString(key)] = Uri.UnescapeDataString(value);
            }
            return query;
        }
    }
}
