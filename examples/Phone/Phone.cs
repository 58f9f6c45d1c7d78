// The host example: the phone's part of starting "Play To", and no more. It runs the UI thread with the
// app's install folder as current directory, creates App, raises Launching, navigates the root frame to
// the manifest's start page (or to a start URI it is given, as the Pictures hub does with ?token=), and
// raises Closing when standard input ends or a line is typed (the phone then saves the app's settings).
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using DlnaApplication;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public class Phone
    {
        /// <summary>The app this phone runs.</summary>
        public App App { get; private set; }

        /// <summary>The start page that WMAppManifest.xml names, as a URI.</summary>
        public static string StartPage()
        {
            XElement task = XDocument.Load("WMAppManifest.xml").Descendants("DefaultTask").Single();
            return "/" + (string)task.Attribute("NavigationPage");
        }

        /// <summary>Launches the app and opens the start page (or startUri).</summary>
        public static Phone Launch(string startUri)
        {
            Environment.SetEnvironmentVariable(PhoneStandIn.PhoneFolder.Variable, PhoneStandIn.PhoneFolder.Load().Directory);
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Phone phone = new Phone();
            Deployment.Current.Dispatcher.Invoke(delegate
            {
                phone.App = new App();
                phone.App.RootFrame.Navigated += delegate(object sender, System.Windows.Navigation.NavigationEventArgs e)
                {
                    Console.WriteLine("page: " + e.Uri);
                };
                PhoneApplicationService.Current.RaiseLaunching();
                phone.App.RootFrame.Navigate(new Uri(startUri ?? StartPage(), UriKind.Relative));
            });
            return phone;
        }

        /// <summary>Closes the app as the phone does when the user leaves it with the back key, and ends it.</summary>
        public void Close()
        {
            Deployment.Current.Dispatcher.Invoke(delegate
            {
                PhoneApplicationService.Current.RaiseClosing();
                IsolatedStorageSettings.ApplicationSettings.Save();
            });
            Deployment.Current.Dispatcher.Shutdown();
        }

        public static void Main(string[] args)
        {
            Phone phone = Launch(args.Length > 0 ? args[0] : null);
            Console.ReadLine();
            phone.Close();
        }
    }
}
