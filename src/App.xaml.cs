using System;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using DlnaApplication.Model;
using DlnaApplication.Utils;
using DlnaApplication.ViewModel.Classes;

namespace DlnaApplication
{
    public partial class App : Application
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// The settings view model, shared by the Settings and Device_list pages.
        /// </summary>
        public SettingsViewModel svm { get; set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            RootFrame = new PhoneApplicationFrame();
            RootVisual = RootFrame;

            PhoneApplicationService.Current.Launching += Application_Launching;
            PhoneApplicationService.Current.Activated += Application_Activated;
            PhoneApplicationService.Current.Deactivated += Application_Deactivated;
            PhoneApplicationService.Current.Closing += Application_Closing;
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // The renderer model the pages share: a page made before it exists listens to no renderer
            DMR.Instance();
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            DMR dmr = DMR.Instance();

            // Only register for device callbacks if we have a network to register for
            dmr.HandleAppActivation(dmr.CurrentSSID == null || !AppUtils.IsWiFiEnabled);
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            DMR.Instance().HandleAppDeactivation();
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            DMR.Instance().Dispose();
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            Console.Error.WriteLine("Unhandled exception: " + e.ExceptionObject);
        }
    }
}
