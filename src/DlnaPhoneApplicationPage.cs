/*
 * Base page that reports media renderer connection status through the system tray's progress
 * indicator. While a page is navigated to it listens to the shared DMR instance's events, turns
 * connection state changes into localized tray text, and starts a three-second timer whose
 * callback clears the text and hides either the tray or only the indicator. Status text appears
 * only once the "showpopup" setting exists, which page_unloaded creates, and some pages are
 * skipped by comparing the current navigation URI. Tray colors and opacity are bound to static
 * helper controls filled from application resources. Back navigation unhooks the event and Loaded
 * handlers.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Threading;
using DlnaApplication.Model;
using DlnaApplication.Utils;
using System.IO.IsolatedStorage;
using System.Runtime.InteropServices;
using System;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Data;
using DlnaApplication.L10n;

namespace DlnaApplication
{
    public class DlnaPhoneApplicationPage : PhoneApplicationPage, IDisposable
    {
        /// <summary>
        /// Shared by all pages: the connected-network text is shown only when the SSID differs from
        /// the last one shown, so moving between pages on the same network does not repeat it.
        /// </summary>
        private static String prevWifiID = null;
        /// <summary>
        /// Device names of this length or longer are cut by getDeviceText.
        /// </summary>
        public static int MaxDevLength { get { return 15; } }
        
        /// <summary>
        /// Copied into the opacity slider when OverrideAppNotificationBarColors runs from this
        /// constructor, so a value set later in a derived constructor body does not reach the tray.
        /// </summary>
        protected double pageSystemTrayOpacity = 1;
        
        /// <summary>
        /// Static TextBlocks act as binding sources for the tray colors and are shared by every
        /// page.
        /// </summary>
        static TextBlock foreground = new TextBlock();
        
        /// <summary>
        /// Replaced by a new slider on each OverrideAppNotificationBarColors call, so each page's
        /// opacity binding gets its own source.
        /// </summary>
        static Slider opacitySlider = new Slider();
        
        static TextBlock background = new TextBlock(); 
    
        public DlnaPhoneApplicationPage()
        {
            // This virtual call runs before dmr is set and before any derived constructor body.
            OverrideAppNotificationBarColors();
            // Without a DMR instance the page gets no dmr and no Loaded or Unloaded handlers.
            if(DMR.instance != null)
            {
                dmr = DMR.Instance();
            
                Loaded += new RoutedEventHandler(page_loaded);
                Unloaded += new RoutedEventHandler(page_unloaded);
            }
            
            // An indicator already set on the page is reused; it starts hidden until status text
            // is shown.
            if ((progressBar = SystemTray.GetProgressIndicator(this)) == null)
            {
                progressBar = new ProgressIndicator();
                SystemTray.SetProgressIndicator(this, progressBar);
            }
            progressBar.IsVisible = false;
        }

        protected virtual void OverrideAppNotificationBarColors()
        {
            try
            {
                // The brush color's text form is held in a TextBlock and bound two-way to the
                // tray's BackgroundColor; the foreground color below works the same way.
                background.Text = ((SolidColorBrush)Application.Current.Resources["DlnaBackgroundBrush"]).Color.ToString();
                Binding backgroundBinding = new Binding("Text");
                backgroundBinding.Source = background;
                backgroundBinding.Mode = BindingMode.TwoWay;
                SetBinding(SystemTray.BackgroundColorProperty, backgroundBinding);
                
                foreground.Text = ((SolidColorBrush)Application.Current.Resources["DlnaForegroundBrush"]).Color.ToString();
                Binding foregroundBinding = new Binding("Text");
                foregroundBinding.Source = foreground;
                foregroundBinding.Mode = BindingMode.TwoWay;
                SetBinding(SystemTray.ForegroundColorProperty, foregroundBinding);
                
                Binding opacityBinding = new Binding("Value");
                opacitySlider = new Slider();
                opacitySlider.Maximum = 1;
                opacitySlider.Minimum = 0;
                opacitySlider.Value = this.pageSystemTrayOpacity;
                opacityBinding.Source = opacitySlider;
                BindingOperations.SetBinding(this, SystemTray.OpacityProperty, opacityBinding);    
            }
            catch (ArgumentNullException e) { }
            catch (ArgumentException e) { }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Detaching first keeps a single subscription across repeated navigations to the same
            // page.
            dmr.EventHandler -= new DMREventHandler(DMREventHandler);
            dmr.EventHandler += new DMREventHandler(DMREventHandler);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Only a back navigation ends the page's life, so only then is the DMR event detached
            // and CleanReferences called.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                dmr.EventHandler -= new DMREventHandler(DMREventHandler);
                CleanReferences();
            }
        }

        /// <summary>
        /// Detaches page_loaded and sets cleaned, which makes the next page_unloaded detach itself
        /// too.
        /// </summary>
        public virtual void CleanReferences()
        {
           Loaded -= new RoutedEventHandler(page_loaded);
           cleaned = true;
        }

        public void page_loaded(object sender, RoutedEventArgs e)
        {
                // Status on load is skipped for the listed pages; elsewhere it needs the
                // "showpopup" setting.
                if (String.Compare(NavigationService.CurrentSource.ToString(), "/Device_list.xaml") != 0 &&
                String.Compare(NavigationService.CurrentSource.ToString(), "/Settings.xaml") != 0 && 
                String.Compare(NavigationService.CurrentSource.ToString(), "/Zune.xaml") != 0 &&
                String.Compare(NavigationService.CurrentSource.ToString(), "/SharePicture.xaml") != 0 &&
                String.Compare(NavigationService.CurrentSource.ToString(), "/VideoSharingScreen.xaml") != 0 && 
                String.Compare(NavigationService.CurrentSource.ToString(), "/MusicSharingScreen.xaml") != 0)
                {
                   if (IsolatedStorageSettings.ApplicationSettings.Contains("showpopup"))
                   {
                      // A newly shown network name is cleared by a timer after three seconds; an
                      // unchanged network shows nothing.
                      if (setWifiText())
                      {
                         dmrDeviceSearchTimer = new System.Threading.Timer(new TimerCallback(DMRDeviceSearchTimerCallback), this, 3000, 3000);
                      }
                      // A connection in progress gets its device text and an indeterminate bar,
                      // with no timer, so it stays until a later state change.
                      if (dmr.ConnectionState == DMRConnection.StateType.connecting )
                      {
                         enableSysTray();
                         setDeviceText(dmr.ConnectionState, dmr.dmrConnection.error);
                         progressBar.IsIndeterminate = true;
                      }
                   }
                }
        }

	    public void page_unloaded(object sender, RoutedEventArgs e)
        {
            disableProgressNote();
            // Only the presence of the key is checked, so after the first unload of any page
            // status text is enabled on later loads and events.
            if (!IsolatedStorageSettings.ApplicationSettings.Contains("showpopup"))
            {
                IsolatedStorageSettings.ApplicationSettings.Add("showpopup", "true");
            }
            if (cleaned)
            {
                Unloaded -= new RoutedEventHandler(page_unloaded);
            }
        }

        protected virtual void enableSysTray( )
        {
            SystemTray.SetIsVisible(this, true);
            progressBar.IsVisible = true;
        }

        protected void disableProgressNote( )
        {
           if (progressBar != null)
           {
              progressBar.IsVisible = false;
           }
        }
        
        protected void disableSysTray( )
        {
            SystemTray.SetIsVisible(this, false);
        }

        /// <summary>
        /// Shows the connected-network text and returns true only when Wi-Fi is on, an SSID is
        /// known, and it differs from prevWifiID. For example, with prevWifiID "Home" and SSID
        /// "Office" it shows the text with "Office", stores it and returns true; a second call with
        /// "Office" returns false and changes nothing.
        /// </summary>
        private bool setWifiText()
        {
            bool retVal = false;
            Boolean wifiIsAvailable = AppUtils.IsWiFiEnabled;
            if (wifiIsAvailable && dmr.CurrentSSID != null)
            {
               if (prevWifiID != dmr.CurrentSSID)
               {
                  enableSysTray();
                  progressBar.Text = AppResources.NwwpDLNAConnectedToStatusBarText + " " + dmr.CurrentSSID;
                  prevWifiID = dmr.CurrentSSID;
                  retVal = true;
               }
            }
            return retVal;
        }
        
        /// <summary>
        /// Handles DMR events on pages that subscribed in OnNavigatedTo. A media error shows the
        /// not-connecting text under a new clearing timer; a connection event stores the
        /// DMRConnection and updates the tray by state, skipping the listed pages.
        /// </summary>
        private void DMREventHandler(DMREvent dmrEvent, System.ComponentModel.PropertyChangedEventArgs args)
        {
            DMRInformation info = dmrEvent.Info;
            if (args.PropertyName == "DMRMediaError")
            {
                if (IsolatedStorageSettings.ApplicationSettings.Contains("showpopup"))
                {
                    enableSysTray();
                    progressBar.Text = AppResources.NwwpDLNAStatuspanenotconnectingtext;
                    dmrDeviceSearchTimer = new System.Threading.Timer(new TimerCallback(DMRDeviceSearchTimerCallback), this, 3000, 3000);
                }
            }
            else if (args.PropertyName == "DMRConnection")
            {
                dmrConnection = (DMRConnection)dmrEvent.Data;
                switch (dmrConnection.State)
                {
                    case DMRConnection.StateType.connected:
                        {
                            // This skip list, unlike page_loaded's, does not include Zune.xaml.
                            if (String.Compare(NavigationService.CurrentSource.ToString(), "/Device_list.xaml") == 0 ||
                                String.Compare(NavigationService.CurrentSource.ToString(), "/Settings.xaml") == 0 ||
                                String.Compare(NavigationService.CurrentSource.ToString(), "/SharePicture.xaml") == 0 ||
                                String.Compare(NavigationService.CurrentSource.ToString(), "/VideoSharingScreen.xaml") == 0 ||
                                String.Compare(NavigationService.CurrentSource.ToString(), "/MusicSharingScreen.xaml") == 0)
                            {

                            }
                            else
                            {
                                if (IsolatedStorageSettings.ApplicationSettings.Contains("showpopup"))
                                {
                                    enableSysTray();
                                    setDeviceText(dmrConnection.State, dmrConnection.Error);
                                    // Any pending timer is disposed first so only one clearing
                                    // callback stays scheduled.
                                    if (dmrDeviceSearchTimer != null)
                                    {
                                        dmrDeviceSearchTimer.Dispose();
                                    }
                                    dmrDeviceSearchTimer = new System.Threading.Timer(new TimerCallback(DMRDeviceSearchTimerCallback), this, 3000, 3000);
                                }
                            }
                            break;
                        }
                    case DMRConnection.StateType.connecting:
                        {
                            if (String.Compare(NavigationService.CurrentSource.ToString(), "/Device_list.xaml") == 0 ||
                                String.Compare(NavigationService.CurrentSource.ToString(), "/Settings.xaml") == 0 ||
                                String.Compare(NavigationService.CurrentSource.ToString(), "/SharePicture.xaml") == 0 ||
                                String.Compare(NavigationService.CurrentSource.ToString(), "/VideoSharingScreen.xaml") == 0 ||
                                String.Compare(NavigationService.CurrentSource.ToString(), "/MusicSharingScreen.xaml") == 0)
                            {

                            }
                            else
                            {
                                if (IsolatedStorageSettings.ApplicationSettings.Contains("showpopup"))
                                {
                                    enableSysTray();
                                    setDeviceText(dmrConnection.State, dmrConnection.Error);
                                    // A connecting state gets no timer, so its text and
                                    // indeterminate bar stay until a later state's timer clears
                                    // them.
                                    progressBar.IsIndeterminate = true;
                                }
                            }
                            break;
                        }
                    case DMRConnection.StateType.disconnected:
                        {
                            if (String.Compare(NavigationService.CurrentSource.ToString(), "/Device_list.xaml") == 0 ||
                                String.Compare(NavigationService.CurrentSource.ToString(), "/Settings.xaml") == 0 ||
                                String.Compare(NavigationService.CurrentSource.ToString(), "/SharePicture.xaml") == 0 ||
                                String.Compare(NavigationService.CurrentSource.ToString(), "/VideoSharingScreen.xaml") == 0 ||
                                String.Compare(NavigationService.CurrentSource.ToString(), "/MusicSharingScreen.xaml") == 0)
                            {

                            }
                            else
                            {
                                if (IsolatedStorageSettings.ApplicationSettings.Contains("showpopup"))
                                {
                                    enableSysTray();
                                    setDeviceText(dmrConnection.State, dmrConnection.Error);
                                    progressBar.IsIndeterminate = true;
                                    // The disconnect text is shown with the bar and cleared three
                                    // seconds later by the replacing timer.
                                    if (dmrDeviceSearchTimer != null)
                                    {
                                        dmrDeviceSearchTimer.Dispose();
                                    }
                                    dmrDeviceSearchTimer = new System.Threading.Timer(new TimerCallback(DMRDeviceSearchTimerCallback), this, 3000, 3000);
                                }
                            }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Names of MaxDevLength (15) or more characters keep their first 15 and get " ....."
        /// appended: "LivingRoomTelevision" becomes "LivingRoomTelev ....."; a name of exactly 15
        /// characters also gets the suffix.
        /// </summary>
        protected static string getDeviceText(string deviceText)
        {
            if (deviceText.Length >= MaxDevLength)
            {
                deviceText = deviceText.Substring(0, MaxDevLength) + " .....";
            }
            return deviceText;
        }

        /// <summary>
        /// Chooses the text from dmr.ConnectionState at call time and does nothing when Wi-Fi is
        /// off. knownDevice is the renderer remembered for the current SSID and devName the name
        /// from Device_list.getDevName; a COMException from these lookups is logged and the text
        /// left as it was.
        /// </summary>
        private void setDeviceText(DMRConnection.StateType state, DMRConnection.ErrorType error)
        {
            String devName = null;
            String knownDevice = null;
            Boolean wifiIsAvailable = AppUtils.IsWiFiEnabled;
            try
            {
                if (wifiIsAvailable)
                {
                    knownDevice = dmr.GetDMRNameForSSID(dmr.CurrentSSID);
                    if (dmr.ConnectionState == DMRConnection.StateType.connected)
                    {
                        devName = dmr.ConnectedDevice.Name;
                        if (devName != null)
                        {
                            devName = getDeviceText(devName);
                            progressBar.Text = AppResources.NwwpDLNAConnectedToStatusBarText + " " + devName;
                        }
                    }
                    if (dmr.ConnectionState == DMRConnection.StateType.connecting )
                    {
                        devName = Device_list.getDevName();
                        // While connecting: with no selected name, the remembered device is shown
                        // as reconnecting; a selected name equal to the remembered one is also
                        // reconnecting; any other selected name is shown as connecting.
                        if (devName == null && knownDevice != null )
                        {
                            knownDevice = getDeviceText(knownDevice);
                            progressBar.Text = AppResources.NwwpDLNAReconnectingStatusBarText + " " + knownDevice;
                        }
                        else if (devName != null && String.Compare(devName, knownDevice) == 0)
                        {
                            devName = getDeviceText(devName);
                            progressBar.Text = AppResources.NwwpDLNAReconnectingStatusBarText + " " + devName;
                        }
                        else if (devName != null)
                        {
                            devName = Device_list.getDevName();
                            devName = getDeviceText(devName);
                            progressBar.Text = AppResources.NwwpDLNAConnectingToStatusBarText + " " + devName;
                        }
                    }
                    if (dmr.ConnectionState == DMRConnection.StateType.disconnected)
                    {
                        devName = Device_list.getDevName();
                        // While disconnected: the remembered device is named when nothing is
                        // selected; for a selected device a connection_fail error gives the
                        // not-connecting text and is reset, so it is reported once, otherwise the
                        // disconnected text is shown.
                        if (devName == null && knownDevice != null)
                        {
                            knownDevice = getDeviceText(knownDevice);
                            progressBar.Text = AppResources.NwwpDLNADisconnectedFromStatusBarText + " " + knownDevice;
                        }
                        else if (devName != null)
                        {
                            if (error == DMRConnection.ErrorType.connection_fail)
                            {
                                devName = getDeviceText(devName);
                                progressBar.Text = AppResources.NwwpDLNAStatuspanenotconnectingtext + " " + devName;
                                dmrConnection.ResetError();
                            }
                            else
                            {
                                devName = getDeviceText(devName);
                                progressBar.Text = AppResources.NwwpDLNADisconnectedFromStatusBarText + " " + devName;
                            }
                        }
                    }
                }
            }
            catch (COMException ex)
            {
                DebugUtils.printExceptionToTrace("Unable to connect to Selected DMR", ex);
            }
        }

        /// <summary>
        /// Clears the text and the indeterminate bar only when some text is set.
        /// </summary>
        private void turnOffStatusText()
        {
            if (progressBar != null && progressBar.Text != null)
            {
                progressBar.Text = null;
                progressBar.IsIndeterminate = false;
            }
        }
        
        /// <summary>
        /// Runs on a timer thread, so the work is posted to the UI thread. Pages in the list hide
        /// the whole tray, others only hide the indicator; the timer is then disposed and nulled,
        /// so it does not keep firing every three seconds.
        /// </summary>
        private void DMRDeviceSearchTimerCallback(object obj)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                turnOffStatusText();
                
                if (String.Compare(NavigationService.CurrentSource.ToString(), "/MainPage.xaml") == 0 ||
                    String.Compare(NavigationService.CurrentSource.ToString(), "/Zune.xaml") == 0 ||
                    String.Compare(NavigationService.CurrentSource.ToString(), "/SharePicture.xaml") == 0 ||
                    String.Compare(NavigationService.CurrentSource.ToString(), "/VideoSharingScreen.xaml") == 0 ||
                    String.Compare(NavigationService.CurrentSource.ToString(), "/MusicSharingScreen.xaml") == 0)
                {
                    disableSysTray();
                }
                else
                {
                    disableProgressNote();
                }
                if (dmrDeviceSearchTimer != null)
                {
                    dmrDeviceSearchTimer.Dispose();
                    dmrDeviceSearchTimer = null;
                }
            });
        }

        /// <summary>
        /// Only the clearing timer is released, and only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (dmrDeviceSearchTimer != null)
                {
                    dmrDeviceSearchTimer.Dispose();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Set only when DMR.instance exists at construction.
        /// </summary>
        DMR dmr;
        protected ProgressIndicator progressBar;
        /// <summary>
        /// The pending status-clearing timer, or null once its callback has run.
        /// </summary>
        System.Threading.Timer dmrDeviceSearchTimer = null;
        bool cleaned = false;    
        /// <summary>
        /// The connection from the latest DMRConnection event; setDeviceText resets its error after
        /// reporting a failure.
        /// </summary>
        DMRConnection dmrConnection;
    }
}
