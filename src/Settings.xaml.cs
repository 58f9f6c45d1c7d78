/*
 * Code-behind for the settings page. One SettingsViewModel kept on App is shared by every page
 * instance, and the latest instance is exposed through the static Instance. Tapping Wi-Fi
 * disconnects the DMR and opens the platform Wi-Fi settings on a background thread, unless a
 * connect or disconnect is in progress. As the model's state listener, the page records entry into
 * Connecting, and on entering Connected it may ask the model to skip the connection page.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using DlnaApplication.L10n;
using DlnaApplication.Model;
using DlnaApplication.View.Controls;
using DlnaApplication.ViewModel.Classes;
using DlnaApplication.Utils;
using Microsoft.Phone.Tasks;
using System.Threading;

namespace DlnaApplication
{
    public partial class Settings : DlnaPhoneApplicationPage, IGUIStateListener
    {
        private DMR dmr;

        private SettingsViewModel svm;

        /// <summary>
        /// Static, so it is shared across instances. It is set true when the model enters
        /// Connecting, and HandleTransitionToState requires it before skipping the connection page
        /// on Connected.
        /// </summary>
        public static bool eventConnecting = false;

        private String version;
        public String Version
        {
            get { return this.version; }
        }

        private String driverVersion;
        public String DriverVersion
        {
            get { return this.driverVersion; }
        }

        /// <summary>
        /// Points to the most recently constructed page.
        /// </summary>
        private static Settings instance = null;

        public static Settings Instance
        {
            get { return Settings.instance; }
        }

        private Thread launchThread;

        public Settings()
        {
            InitializeComponent();

            this.dmr = DMR.Instance();

            // The first page creates the model, passing itself as both arguments, and stores it on
            // App. Later pages reuse it and claim StateListener only when none is set.
            if ((Application.Current as App).svm == null)
            {
                this.svm = new SettingsViewModel(this, this);
                (Application.Current as App).svm = this.svm;
            }
            else
            {
                this.svm = (Application.Current as App).svm;
                if (this.svm.StateListener == null)
                {
                    this.svm.StateListener = this;
                }
            }

            this.LayoutRoot.DataContext = this.svm;

            Settings.instance = this;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The model outlives pages, so each visit rebinds it to the page instance currently
            // shown.
            this.svm.ParentPage = this;
            this.svm.RefreshWifi = true;
            this.svm.ViewOnNavigatedTo(null, e);
            
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            this.svm.ViewOnNavigatedFrom(e);

            // Only the page's own references are cleared; the model remains on App, which is why
            // HandleTransitionToState reloads svm from App when it is null.
            if (e.NavigationMode == NavigationMode.Back)
            {
                this.DataContext = null;
                this.LayoutRoot.DataContext = null;
                this.svm = null;
            }
        }

        private void Wifi_Tap(object sender, GestureEventArgs e)
        {
            // Taps are ignored while a connection is being made or torn down.
            if (dmr.ConnectionState == DMRConnection.StateType.connecting ||
                dmr.ConnectionState == DMRConnection.StateType.disconnecting)
            {
                return;
            }

            if (this.launchThread == null || this.launchThread.IsAlive == false)
            {
                // The DMR is disconnected before the Wi-Fi settings open, and only one launch
                // thread runs at a time; a COMException from Show is swallowed.
                dmr.Disconnect(false);

                this.launchThread = new Thread(new ThreadStart(delegate()
                {
                    try
                    {
                        ConnectionSettingsTask settings = new ConnectionSettingsTask();
                        settings.ConnectionSettingsType = ConnectionSettingsType.WiFi;
                        settings.Show();
                    }
                    catch (System.Runtime.InteropServices.COMException) { }
                }));
                launchThread.Name = "wifiLaunchThread";
                launchThread.Start();
            }
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Back-key handling is delegated entirely to the static HandleBackKey, which receives
            // the cancel arguments.
            SettingsViewModel.HandleBackKey(e);
        }

        private void ShareContent_Tap(object sender, GestureEventArgs e)
        {
            this.NavigationService.Navigate(AppUtils.DeviceListUri);
        }

        public void HandleTransitionFromState(object oldState)
        {
            // Every case leaves the state without any action.
            SettingsViewModel.StateType sState = (SettingsViewModel.StateType)oldState;

            switch (sState)
            {
                case SettingsViewModel.StateType.Unknown:
                    break;
                case SettingsViewModel.StateType.NoWiFi:
                    break;
                case SettingsViewModel.StateType.Searching:
                    break;
                case SettingsViewModel.StateType.PassivelyWaiting:
                    break;
                case SettingsViewModel.StateType.Connecting:
                    break;
                case SettingsViewModel.StateType.Connected:
                    break;
                case SettingsViewModel.StateType.Disconnecting:
                    break;
            }
        }

        public void HandleTransitionToState(object newState)
        {
            SettingsViewModel.StateType sState = (SettingsViewModel.StateType)newState;

            switch (sState)
            {
                case SettingsViewModel.StateType.NoWiFi:
                case SettingsViewModel.StateType.Searching:
                case SettingsViewModel.StateType.PassivelyWaiting:
                case SettingsViewModel.StateType.Disconnecting:
                    break;

                case SettingsViewModel.StateType.Connecting:
                    eventConnecting = true;
                    break;

                case SettingsViewModel.StateType.Connected:
                    // Skipping needs a connected device, the connecting flag, and either more than
                    // one back-stack entry or sharing started with no connection.
                    int count = this.NavigationService.BackStack.Count<JournalEntry>();

                    if (this.dmr.ConnectedDevice != null && (count > 1 || PageViewModel.sharingInitiatedWithNoConnection) && eventConnecting == true)
                    {
                        if (this.svm == null)
                        {
                            // svm may have been cleared by a back navigation, so the shared
                            // instance is fetched from App.
                            this.svm = (Application.Current as App).svm;
                        }
                        this.svm.skipConnectionPage();
                    }
                    break;
            }
        }

        private void advanced_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/View/Pages/Server/ServerPage.xaml", UriKind.Relative));
        }
    }
}
