using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Xunit;

// One phone at a time: PHONE_DIR is the process's.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DlnaApplication.Tests
{
    /// <summary>
    /// One start of the phone's process: the app and its stand-ins are loaded afresh (their statics too),
    /// so that a test can start, close and start the app again on the same phone folder.
    /// </summary>
    public class PhoneSession : AssemblyLoadContext
    {
        /// <summary>
        /// These assemblies load afresh in each session so their statics start empty; the test
        /// assembly is here so the scenario binds to the fresh copies.
        /// </summary>
        private static readonly string[] Fresh = { "DlnaApplication", "Silverlight", "PhoneControls", "PhoneLibraries",
            "MediaShare", "PhoneFolder", "Phone", "DlnaApplication.Tests" };

        /// <summary>
        /// Each session gets its own name.
        /// </summary>
        private PhoneSession() : base("phone session " + Guid.NewGuid())
        {
        }

        protected override Assembly Load(AssemblyName name)
        {
            // Null leaves the assembly to the default context, shared by all sessions.
            if (Array.IndexOf(Fresh, name.Name) < 0)
            {
                return null;
            }
            // Loaded from the test's output folder by simple name, so each named assembly must sit
            // there as name.dll.
            return LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
        }

        /// <summary>Runs the static method `scenario` of `type` in a new process start on the phone folder `phoneDir`.</summary>
        public static void Run(string phoneDir, Type type, string scenario)
        {
            // Process-wide and set before the fresh assemblies load, hence no parallel tests.
            Environment.SetEnvironmentVariable("PHONE_DIR", phoneDir);
            PhoneSession session = new PhoneSession();
            // The type from the fresh load of the test assembly, not the one already running, so
            // the scenario's calls reach the fresh app.
            Type fresh = session.LoadFromAssemblyPath(type.Assembly.Location).GetType(type.FullName);
            try
            {
                fresh.GetMethod(scenario).Invoke(null, null);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the scenario's own exception with its stack, so a failure shows the
                // assertion rather than the reflection wrapper.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        /// <summary>Runs f on the UI thread and returns its value.</summary>
        public static T Ui<T>(Func<T> f)
        {
            // Invoke waits until f has run on the UI thread.
            return Deployment.Current.Dispatcher.Invoke(f);
        }

        public static void Ui(Action a)
        {
            Deployment.Current.Dispatcher.Invoke(a);
        }

        /// <summary>Runs a on the UI thread in one go, as taps quicker than the renderer's answer; fails when the UI thread stays blocked.</summary>
        public static void OneTurn(Action a, string what)
        {
            ManualResetEventSlim done = new ManualResetEventSlim();
            // Queued as one item, so nothing else runs on the UI thread between a's steps.
            Deployment.Current.Dispatcher.BeginInvoke(() => { a(); done.Set(); });
            // Fails after 5 seconds without the action having finished.
            Assert.True(done.Wait(TimeSpan.FromSeconds(5)), "the UI thread blocked by " + what);
        }

        /// <summary>The element named in the page's XAML.</summary>
        public static T Named<T>(FrameworkElement page, string name) where T : class
        {
            // Gives null when no element has the name or it is of another type.
            return Ui(() => page.FindName(name) as T);
        }

        /// <summary>Waits for the frame to show a page of type T and returns it.</summary>
        public static T Shown<T>(PhoneHost.Phone phone) where T : class
        {
            Until(() => phone.App.RootFrame.Content is T, "the page " + typeof(T).Name);
            return Ui(() => phone.App.RootFrame.Content as T);
        }

        /// <summary>Taps the element named in the page's XAML.</summary>
        public static void Tap(FrameworkElement page, string name)
        {
            Ui(() => ((UIElement)page.FindName(name)).RaiseTap());
        }

        /// <summary>Taps the item template of the list's item at index, as a finger on that row.</summary>
        public static void TapItem(ItemsControl list, int index)
        {
            // The container's Content is the root of the row's item template.
            Ui(() => ((UIElement)((ContentControl)list.ItemContainerGenerator.ContainerFromIndex(index)).Content).RaiseTap());
        }

        /// <summary>The element named in the item template of the list's row at index.</summary>
        public static T RowElement<T>(ItemsControl list, int index, string name) where T : FrameworkElement
        {
            return Ui(() => (T)((FrameworkElement)((ContentControl)list.ItemContainerGenerator.ContainerFromIndex(index)).Content).FindName(name));
        }

        /// <summary>From the main page: Settings, the device list, a tap on the only renderer; back on the main page once connected.</summary>
        public static MainPage ConnectFromMainPage(PhoneHost.Phone phone)
        {
            Until(() => DlnaApplication.Model.DMR.Instance().CurrentSSID != null, "the engine to read the Wi-Fi network");
            Tap(Shown<MainPage>(phone), "ConnectionTextBlock");
            Tap(Shown<Settings>(phone), "ShareContent");
            ListBox devices = Named<ListBox>(Shown<Device_list>(phone), "DeviceListBox");
            // Only for folders with a single renderer: the tap always goes to row 0.
            Until(() => devices.Items.Count == 1, "the renderer in the device list");
            TapItem(devices, 0);
            Until(() => DlnaApplication.Model.DMR.Instance().ConnectionState == DlnaApplication.Model.DMRConnection.StateType.connected, "the connection");
            // Back twice: device list to Settings, then Settings to the main page.
            Ui(() => phone.App.RootFrame.RaiseBackKeyPress());
            Shown<Settings>(phone);
            Ui(() => phone.App.RootFrame.RaiseBackKeyPress());
            return Shown<MainPage>(phone);
        }

        /// <summary>Waits until the condition, checked on the UI thread, holds; fails after the timeout.</summary>
        public static void Until(Func<bool> condition, string what, int seconds = 10)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            // A condition already true returns at once; otherwise it is checked every 50 ms until
            // the deadline.
            while (!Ui(condition))
            {
                if (DateTime.UtcNow > end)
                {
                    Assert.Fail("timed out waiting for: " + what);
                }
                Thread.Sleep(50);
            }
        }
    }
}
