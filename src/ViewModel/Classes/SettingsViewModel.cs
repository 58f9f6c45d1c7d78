using System;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Media;
using System.Collections.Generic;
using System.Threading;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.InteropServices;
using DlnaApplication.L10n;
using DlnaApplication.Model;
using DlnaApplication.Utils;

namespace DlnaApplication.ViewModel.Classes
{
    /// <summary>
    /// This class is used to track the current GUI that we are in.
    /// </summary>
    public class SettingsViewModel : PageViewModel
    {
        #region states and state variables
        /// <summary>
        /// This gives the various states that the GUI can take.
        /// Use the State property to determine the current state that settings is in.
        /// </summary>
        public enum StateType : int
        {
            Unknown = 0,

            // the WiFi adapter is turned off
            NoWiFi = 1,

            // wifi and everything is on, but we dont know what the state is.
            Searching = 2,

            // wifi is dected, then the DMR is detected.
            // no connections are currently happening, just waiting for  the user to initiate one
            PassivelyWaiting = 3,

            // we have initiated a connection, but no response from the DMR so far
            Connecting = 4,

            // We are highlighting a selection, and are basically waiting for the connection to succeed
            Connected = 5,

            // We have initiated a disconnect
            Disconnecting = 6
        }

        public StateType State
        {
            get
            {
                return (StateType)state;
            }
        }
	    #endregion states and state variables

        #region private fields
        private string version;
        private DMRList devicelist = null;

        // We use this thread to get the most up to date WiFi SSID name every time they enter
        public BackgroundWorker worker;
        
        // save the Wifi information so we can reset to it in the getter.
        // Isnt necessary, but it looks less ridiculous.
        public string wifiID = null;

        private string driverVersion;
        
        private bool stillSearching = false;
        #endregion

        #region Getter and Setter fields for data bindings
        /// <summary>
        /// Getter/setter for driver version
        /// </summary>
        public string Version
        {
            get { return version; }
        }
        public string DriverVersion
        {
            get { return driverVersion; }
        }

        /// <summary>
        /// Getter/setter for Current SSID
        /// Returns the wifiID or a hook to reconnecting wifi
        /// </summary>
        public string CurrentSSID
        {
            // Reading this getter has a side effect. While WiFi is off or the worker is still
            // refreshing, it moves the GUI into Searching before it returns any text. A binding
            // that reads CurrentSSID can therefore change State.
            get
            {   
                // we need to get the device to connect
                if (!AppUtils.IsWiFiEnabled || worker.IsBusy)
                {
                    TransitionState(StateType.Searching);
                    // we check if the current ssid is null or wifi is off
                    if (mydmr.CurrentSSID == null || !AppUtils.IsWiFiEnabled)
                    {
                        return AppResources.NwwpDLNAConnectionScreenWiFiSetupListItem2Text;
                    }
                    // If we are searching, we need to make the ssid the hookup again
                    // Until we stop searching, this must happen to not hook up to a phantom 
                    // ssid name that would happen.  When you are searching, it erases the last known ssid
                    // which then stays.  This force resets it everytime.
                    return mydmr.CurrentSSID;
                }
                else
                {
                    // With WiFi on and no refresh running, the state is left alone. A null SSID
                    // still shows the WiFi setup text instead of an empty label.
                    if (mydmr.CurrentSSID == null)
                    {
                        return AppResources.NwwpDLNAConnectionScreenWiFiSetupListItem2Text;
                    }
                    // return mydmr.CurrentSSID so we can print out the neighborhood
                    return mydmr.CurrentSSID;
                }
            }
            set
            {
                // The assigned value is never stored. Assigning anything only raises a change
                // notification, so bindings re-read the getter above.
                try
                {
                    // BeginInvoke queues the notification onto the UI thread, so this setter can
                    // be called from the worker or from device callbacks.
                    if (HasPropertyChanged())
                    {
                        // handle invalid current thread exception
                        Deployment.Current.Dispatcher.BeginInvoke(delegate
                        {
                            // The check is repeated inside the queued delegate because the
                            // delegate runs later on the UI thread, and the outcome can differ by
                            // then.
                            if (HasPropertyChanged())
                            {
                                SendPropertyChangedEvent("CurrentSSID");
                            }
                        });
                    }
                }
                 catch (InvalidOperationException)
                {
                    // Cant do much about the thread accessing the UI overlap here.
                }
            }
        }

        /// <summary>
        /// Getter/setter for the devices
        /// </summary>
        public DMRList DeviceNameList
        {
            set
            {
                devicelist = value;
                try
                {
                    if (HasPropertyChanged())
                    {
                        // handle invalid current thread exception
                        Deployment.Current.Dispatcher.BeginInvoke(delegate
                        {
                            if (HasPropertyChanged())
                            {
                                SendPropertyChangedEvent("DeviceNameList");
                            }
                        });
                    }
                }
                 catch (InvalidOperationException)
                {
                    // Cant do much about the thread accessing the UI overlap here.
                }
            }
            get
            {
                return devicelist;
            }
        }

        /// <summary>
        /// Getter/setter for number of devices in the device list
        /// </summary>
        public int DeviceListCount
        {
            get
            {
                // devicelist must be non-null here. With no list assigned, this getter throws
                // instead of returning zero.
                return devicelist.Count;
            }
            set
            {
                // As with CurrentSSID, the value is ignored and only a notification is sent. The
                // count is always read live from devicelist.
                if (HasPropertyChanged())
                {
                    // handle invalid current thread exception
                    Deployment.Current.Dispatcher.BeginInvoke(delegate
                    {
                        if (HasPropertyChanged())
                        {
                            SendPropertyChangedEvent("DeviceListCount");
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Getter/setter for Waiting (progress bar)
        /// </summary>
        private bool waiting = true;
        public bool Waiting
        {
            get 
            { 
                return waiting; 
            }
            set
            {
                // The field is stored synchronously, so a read right after the assignment already
                // sees the new value, even though the notification arrives later.
                waiting = value;
                if (HasPropertyChanged())
                {
                    // handle invalid current thread exception
                    Deployment.Current.Dispatcher.BeginInvoke(delegate
                    {
                        SendPropertyChangedEvent("Waiting");
                    });
                }
            }
        }

        /// <summary>
        /// Getter/setter for Searching variable
        /// </summary>
        private bool searching = true;
        public bool Searching
        {
            get 
            {
                return searching; 
            }
            set
            {
                searching = value;
                if (HasPropertyChanged())
                {
                    // handle invalid current thread exception
                    Deployment.Current.Dispatcher.BeginInvoke(delegate
                    {
                        SendPropertyChangedEvent("Searching");
                    });
                }
            }
        }

        public bool StillSearching
        {
            get
            {
                return stillSearching;
            }
            set
            {
                stillSearching = value;
                if (HasPropertyChanged())
                {
                    // handle invalid current thread exception
                    Deployment.Current.Dispatcher.BeginInvoke(delegate
                    {
                        SendPropertyChangedEvent("StillSearching");
                    });
                }
            }
        }

        /// <summary>
        /// Getter/setter for WifiEnabled variable
        /// </summary>
        public bool WifiEnabled
        {
            get
            {
                return AppUtils.IsWiFiEnabled;
            }
            set
            {
                // The value is ignored. The getter always reports AppUtils.IsWiFiEnabled, and this
                // setter only re-notifies.
                if (HasPropertyChanged())
                {
                    // handle invalid current thread exception
                    Deployment.Current.Dispatcher.BeginInvoke(delegate
                    {
                        if (HasPropertyChanged())
                        {
                            SendPropertyChangedEvent("WifiEnabled");
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Getter/setter for get wifi adapter on or off
        /// </summary>
        public bool WifiConnected
        {
            get
            {
                // True only when the adapter is on and an SSID is known. An enabled adapter with
                // no network counts as not connected.
                if (!AppUtils.IsWiFiEnabled)
                {
                    return false;
                }
                if (mydmr.CurrentSSID == null)
                {
                    return false;
                }
                return true;
            }
            set
            {
                if (HasPropertyChanged())
                {
                    // handle invalid current thread exception
                    Deployment.Current.Dispatcher.BeginInvoke(delegate
                    {
                        if (HasPropertyChanged())
                        {
                            SendPropertyChangedEvent("WifiConnected");
                        }
                    });
                }
            }
        }


        /// <summary>
        /// Getter/setter for ConnectedDMR
        /// </summary>
        private DMRInformation connectedDMR = null;
        public DMRInformation ConnectedDMR
        {
            // The getter always reads the model's current device, while the setter only fills
            // connectedDMR. That field records which device carries our Connection handler, so the
            // two can differ until dmr_PropertyChanged catches up.
            get
            {
                return mydmr.ConnectedDevice;
            }
            set
            {
                connectedDMR = value;
                NotifyPropertyChanged("ConnectedDMR");
            }
        }

        /// <summary>
        /// Getter/setter for The DMRStatus.  Sets either the state of the DMR or the Connected (greyed) text.
        /// </summary>
        private string dmrstatus = AppResources.NwwpDLNAConnectionScreenDLNADeviceListItem2Text;
        public string DMRStatus
        {
            get
            {
                return dmrstatus;
            }
            set
            {
                dmrstatus = value;
                NotifyPropertyChanged("DMRStatus");
            }
        }

        /// <summary>
        /// Getter/setter for the brush color for the dmr status. The disconnected brush is Gray.
        /// </summary>
        private SolidColorBrush dmrStatusColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
        public SolidColorBrush DMRStatusColor
        {
            get
            {
                return dmrStatusColor;
            }
            set
            {
                dmrStatusColor = value;
                NotifyPropertyChanged("DMRStatusColor");
            }
        }      
        #endregion Getter and setter fields for data bindings

        public bool RefreshWifi = true;

        public SettingsViewModel(System.Windows.Controls.Page basePage, IGUIStateListener baseListener = null)
            : base(basePage, baseListener)
        {
            //Initialize the worker to asynchronously get the updated wireless network state of the phone
            state = StateType.Unknown;
            version = AppUtils.GetAppAttribute("Version");
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = false;
            worker.DoWork += new DoWorkEventHandler(dowork_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            // devicelist starts as the model's list. dmr_PropertyChanged replaces it when the
            // model reports a different DeviceNameList.
            devicelist = mydmr.DeviceList;
            string dmcVersion = null;
            // Without the media sharing interface, driverVersion stays null and DriverVersion
            // binds to null. dmcVersion is read but not kept.
            if (MediaSharing.MediaComBridge.mediaShareInterface != null)
            {
                MediaSharing.MediaComBridge.mediaShareInterface.GetVersionInfo(out this.driverVersion, out dmcVersion);
            }
        }

        ~SettingsViewModel()
        {
            if (mydmr != null)
            {
                // A new delegate instance still removes the earlier subscription, because delegate
                // removal matches on target and method rather than on the instance.
                mydmr.PropertyChanged -= new PropertyChangedEventHandler(dmr_PropertyChanged);
                if (mydmr.ConnectedDevice != null)
                {
                    mydmr.ConnectedDevice.PropertyChanged -= new PropertyChangedEventHandler(connectedDMR_PropertyChanged);
                }
                
            }
            if (connectedDMR != null)
            {
                connectedDMR.PropertyChanged -= new PropertyChangedEventHandler(connectedDMR_PropertyChanged);
            }
        }

        /// <summary>
        /// This is an external method for transitioning the state.
        /// IT SHOULD ONLY BE CALLED BY THE CONNECTION STATER.
        /// This is because we dont want multiple different sources hooking up
        /// the state, which can cause issues within the GUI.  We want the mydmr and the event handling
        /// (this class) to move the GUI around.  Noone else.  Especially not the connection state monitoring.
        /// </summary>
        public void TransitionState(StateType newState)
        {
            // Cover global transition events
            base.TransitionState(newState);

            // Cover local transition events
            switch (newState)
            {
                // Unknown and any unlisted value only get the base transition. Waiting, Searching
                // and StillSearching keep whatever they held.
                default:
                    break;
                case StateType.NoWiFi:
                    if (devicelist != null)
                    {
                        devicelist.Clear();
                    }
                    break;
                // Flags per state, as Waiting/Searching/StillSearching: Searching is on/on/off,
                // PassivelyWaiting off/off/off, Connecting on/off/off, Connected off/off/off.
                // NoWiFi leaves all three unchanged and only empties the list.
                case StateType.Searching:
                    Waiting = true;
                    Searching = true;
                    StillSearching = false;
                    break;

                case StateType.PassivelyWaiting:
                    Waiting = false;
                    Searching = false;
                    StillSearching = false;
                    break;

                case StateType.Connecting:
                    Waiting = true;
                    Searching = false;
                    StillSearching = false;
                    break;

                case StateType.Connected:
                    Waiting = false;
                    Searching = false;
                    StillSearching = false;
                    break;

                case StateType.Disconnecting:
                    Waiting = true;
                    // Searching is only switched on when no devices remain. With devices still
                    // listed, it keeps its previous value. devicelist must be non-null on this
                    // path.
                    if (devicelist.Count == 0)
                    {
                        Searching = true;
                    }
                    StillSearching = false;
                    break;
            }
        }

        public void GuiWaitingForSearch()
        {
            // We have no devices to search for, lets do a low level search.
            if (devicelist.Count == 0)
            {
                // This only applies with an empty list. It gives Waiting on, Searching off,
                // StillSearching on, a combination no TransitionState case sets. With devices
                // listed, the method does nothing.
                Waiting = true;
                Searching = false;
                StillSearching = true;
            }
        }

        public void GuiSearching()
        {
            // Sets the same flags as the Searching state but leaves State unchanged.
            Waiting = true;
            Searching = true;
            StillSearching = false;
        }

        #region Worker Thread
        public void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after dowork_DoWork finishes, including when that method swallowed an
            // exception, so the GUI state is re-derived after every refresh attempt.
            CheckWifiAndConnectionState();
        }

        public void dowork_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                string ssid;
                // The returned SSID is discarded, and the result is read afterwards through
                // mydmr.CurrentSSID. DMR and COM failures are swallowed, so a failed refresh still
                // completes normally and reaches worker_RunWorkerCompleted.
                mydmr.RefreshWiFiSSID(out ssid);
            }
            catch (DMRException)
            {
            }
            catch (COMException)
            {
            }
        }

        /// <summary>
        /// GUI state tracking.
        /// Effectively tells us what GUI we need to be displaying
        ///   given a number of specific asynchronous events happening.
        /// </summary>
        public void CheckWifiAndConnectionState()
        {
            // Decision order: no SSID gives NoWiFi, and an SSID with an empty device list gives
            // Searching. Otherwise the model's connection state picks the GUI state. Example: SSID
            // known, two devices, model says connected, but CheckConnectionState() returns false,
            // giving PassivelyWaiting.
            if (mydmr.CurrentSSID != null)
            {
                if (mydmr.DeviceList.Count > 0)
                {
                    if (mydmr.ConnectionState == DMRConnection.StateType.connecting)
                    {
                        TransitionState(StateType.Connecting);
                    }
                    else if (mydmr.ConnectionState == DMRConnection.StateType.disconnecting)
                    {
                        TransitionState(StateType.Disconnecting);
                    }
                    else if (mydmr.ConnectionState == DMRConnection.StateType.connected)
                    {
                        // Make sure the DMR is still connected too
                        if (mydmr.CheckConnectionState())
                        {
                            TransitionState(StateType.Connected);
                        }
                        else
                        {
                            TransitionState(StateType.PassivelyWaiting);
                        }
                    }
                    else
                    {
                        TransitionState(StateType.PassivelyWaiting);
                    }
                }
                else
                {
                    TransitionState(StateType.Searching);
                }
            }
            else
            {
                TransitionState(StateType.NoWiFi);
            }
        }
        #endregion

        /// <summary>
        /// This function is used as a hack for when the browser displayed a webpage when triggering
        /// the application, rather than triggering initially to the connection page.
        /// The solution to this is to navigate to the caller if we needed hookup.
        /// </summary>
        public void skipConnectionPage()
        {
            string previousPageSource = null;

            if (ParentPage != null)
            {
                // The application may be launched as a file association (meaning user may have triggered
                // the application from the browser, rather than launching the app directly).
                // We need in essence to look one back on the source to determine if we originally came from
                // a file association or not.  This means having to poke down into the back stack of our own,
                // and determine the source to -that- journal entry to determine originality.
                // There are two cases here -
                //      case 1) your back stack has 1 element (launched directly to Settings)
                //      case 2) OR your back stack is the sharing page, Settings.xaml
                if (PageViewModel.sharingInitiatedWithNoConnection || PageViewModel.sharingInitiatedWithConnection)
                {

                    // Navigation only happens while a share is pending and the GUI has reached
                    // Connected. ElementAt(0) is the most recent back entry, the page GoBack would
                    // return to. Once a share is pending, sharingInitiatedWithNoConnection is
                    // cleared at the end even if nothing navigated. sharingInitiatedWithConnection
                    // is left as it was here.
                    int sizeOfBack = ParentPage.NavigationService.BackStack.Count();
                    if (State == StateType.Connected)
                    {
                        // check if only 1 element in the back stack and it is null
                        if (sizeOfBack == 1)
                        {
                            if (ParentPage.NavigationService.BackStack.ElementAt(0) != null)
                            {
                                // if Settings is current on top of the stack
                                if (String.Compare(ParentPage.NavigationService.CurrentSource.ToString(), "/Settings.xaml") == 0)
                                {
                                    // and SharePicture is under top of the stack then go back
                                    if (String.Compare(ParentPage.NavigationService.BackStack.ElementAt(0).Source.ToString(), "/SharePicture.xaml") == 0)
                                    {
                                        ParentPage.NavigationService.GoBack();
                                    }
                                    else // else go to the one in Resources[SharingTargetProperty]
                                    {
                                        // The stored sharing target is used once. It is removed
                                        // right after navigating, and the branch below only reads
                                        // it while the key is still present.
                                        Uri resourceUri = (Uri)Application.Current.Resources[AppUtils.SharingTargetProperty];
                                        ParentPage.NavigationService.Navigate(resourceUri);
                                        Application.Current.Resources.Remove(AppUtils.SharingTargetProperty);
                                    }
                                }
                                else // else i.e., SharePicture is on top of the stack, just remove it and go back
                                {
                                    // In the case 2, 
                                    ParentPage.NavigationService.RemoveBackEntry();
                                    // RemoveBackEntry drops the newest back entry first, so GoBack
                                    // lands one page further down.
                                    ParentPage.NavigationService.GoBack();
                                }
                                // Finally, assign eventConnecting to false, otherwise when user tap on a device in the list
                                // it will not go forward
                                Settings.eventConnecting = false;

                            }
                        }
                        else if (sizeOfBack > 1) // when more than 1 elements in the back stack
                        {
                            // ElementAt(1) needs at least two back entries, which this branch
                            // guarantees. It is the page below the most recent one.
                            previousPageSource = ParentPage.NavigationService.BackStack.ElementAt(1).Source.ToString();
                            if (Application.Current.Resources.Contains(AppUtils.SharingTargetProperty))
                            {
                                // if SharePicture is under the top of the stack, just remove it and go back
                                // to Settings
                                if (String.Compare(
                                        previousPageSource,
                                        "/SharePicture.xaml") == 0)
                                {
                                    ParentPage.NavigationService.RemoveBackEntry();
                                    ParentPage.NavigationService.GoBack();
                                }
                                else if (String.Compare(ParentPage.NavigationService.BackStack.ElementAt(0).Source.ToString(), "/SharePicture.xaml") == 0)
                                {
                                    ParentPage.NavigationService.GoBack();
                                }
                                else
                                {
                                    Uri resourceUri = (Uri)Application.Current.Resources[AppUtils.SharingTargetProperty];
                                    ParentPage.NavigationService.Navigate(resourceUri);
                                    Application.Current.Resources.Remove(AppUtils.SharingTargetProperty);
                                }
                                // Finally, assign eventConnecting to false, otherwise when user tap on a device in the list
                                // it will not go forward
                                Settings.eventConnecting = false;
                            }
                            else if (ParentPage.NavigationService.BackStack.ElementAt(1) != null)
                            {
                                if (String.Compare(ParentPage.NavigationService.CurrentSource.ToString(), "/Settings.xaml") == 0)
                                {
                                    ParentPage.NavigationService.GoBack();
                                }
                                else
                                {
                                    ParentPage.NavigationService.RemoveBackEntry();
                                    ParentPage.NavigationService.GoBack();
                                }
                                // eventConnecting is cleared only on paths that navigate. When no
                                // branch navigates, it keeps its value.
                                Settings.eventConnecting = false;
                            }
                        }
                    }
                    // Regardless of how, we are finished with the hackish method of determining the source pages.
                    PageViewModel.sharingInitiatedWithNoConnection = false;
                }
            }
        }

        public override void ViewOnNavigatedTo(IDictionary<string, string> args, NavigationEventArgs e)
        {
            base.ViewOnNavigatedTo(args, e);

            if (state == null)
            {
                state = StateType.Unknown;
            }

            // Populate the device list
            mydmr.SetDMRListChangedHandler(new NotifyCollectionChangedEventHandler(DMRListCollectionChanged));

            // Other hacking methods to get other aspects of the model loaded as it needs
            // Call the background worker whenever there are any updates that should happen so the devices
            // are updated.  This is cheaper than a thread join, despite some duplication.
            if (!worker.IsBusy && RefreshWifi)
            {
                // RunWorkerAsync throws InvalidOperationException while a run is in progress,
                // hence the IsBusy check. Setting RefreshWifi to false skips the SSID refresh on
                // this visit.
                worker.RunWorkerAsync();
            }

            // Remove-then-add keeps exactly one subscription however often the page is navigated
            // to. The same holds for the device event and connected-device handlers below.
            mydmr.PropertyChanged -= new PropertyChangedEventHandler(dmr_PropertyChanged);
            mydmr.PropertyChanged += new PropertyChangedEventHandler(dmr_PropertyChanged);
            mydmr.EventHandler -= DMREventHandler;
            mydmr.EventHandler += DMREventHandler;
            if (mydmr.ConnectedDevice != null)
            {
                // Going through the setter stores the field later used for unsubscription and
                // queues a ConnectedDMR notification.
                ConnectedDMR = mydmr.ConnectedDevice;
                mydmr.ConnectedDevice.PropertyChanged -= new PropertyChangedEventHandler(connectedDMR_PropertyChanged);
                mydmr.ConnectedDevice.PropertyChanged += new PropertyChangedEventHandler(connectedDMR_PropertyChanged);
                SetDMRText();
            }
        }

        private void SetDMRText() { 
            //connected state - print DMR name and black text
            // hookup state - print text in gray and map the color.
            if (ConnectedDMR != null)
            {
                // Connection is compared with localized resource strings, so the model must set it
                // from the same resources for these branches to match. Connected shows the device
                // name, and connecting or still connecting shows the connecting text. Try again or
                // disconnected falls back to the default list text, and any other value is shown
                // as is.
                if (ConnectedDMR.Connection == AppResources.NwwpDLNADeviceSelectionScreenConnectedListItem2Text)
                {
                    DMRStatus = connectedDMR.Name;
                }
                else if (ConnectedDMR.Connection == AppResources.NwwpDLNADeviceSelectionScreenConnectingListItem2Text ||
                    ConnectedDMR.Connection == AppResources.NwwpDLNADeviceSelectionScreenStillConnectingListItem2Text)
                {
                    DMRStatus = AppResources.NwwpDLNADeviceSelectionScreenConnectingListItem2Text;
                }
                else if (ConnectedDMR.Connection == AppResources.NwwpDLNADeviceSelectionScreenTryAgainListItem2Text ||
                    ConnectedDMR.Connection == AppResources.NwwpDLNADeviceSelectionScreenDisconnectedListItemText)
                {
                    DMRStatus = AppResources.NwwpDLNAConnectionScreenDLNADeviceListItem2Text;
                }
                else
                {
                    DMRStatus = ConnectedDMR.Connection;
                }
                // The colour always follows the device while one is present. Without a device it
                // reverts to gray.
                DMRStatusColor = ConnectedDMR.ConnectionColor;
            }
            else
            {
                DMRStatus = AppResources.NwwpDLNAConnectionScreenDLNADeviceListItem2Text;
                DMRStatusColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
            }
        }


        private void dmr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentSSID")
            {
                // These setters ignore the assigned value and only re-notify. WifiConnected and
                // WifiEnabled still report from their getters, not from the true written here.
                CurrentSSID = mydmr.CurrentSSID;
                WifiConnected = true;
                WifiEnabled = true;

                // Device updates are registered only while an SSID is known and unregistered once
                // it is lost.
                if (mydmr.CurrentSSID != null)
                {
                    mydmr.RegisterForDeviceUpdateCallback(false);
                }
                else
                {
                    mydmr.UnregisterForDeviceUpdateCallback();
                }
            }
            else if (e.PropertyName == "DeviceNameList")
            {
                // In effect the list is reassigned whenever the model's reference differs, so an
                // unchanged list raises no DeviceNameList notification.
                if ((DeviceNameList == null) && (mydmr.DeviceList != null) || (DeviceNameList != mydmr.DeviceList))
                {
                    DeviceNameList = mydmr.DeviceList;
                }
            }
            else if (e.PropertyName == "ConnectedDevice")
            {
                NotifyPropertyChanged("ConnectedDMR");
                if (mydmr.ConnectedDevice != null)
                {
                    // When the same device is reported again, nothing is re-subscribed and the
                    // text is not refreshed here. connectedDMR_PropertyChanged keeps it current
                    // instead.
                    if (connectedDMR != mydmr.ConnectedDevice)
                    {
                        if (connectedDMR != null)
                        {
                            connectedDMR.PropertyChanged -= new PropertyChangedEventHandler(connectedDMR_PropertyChanged);
                        }
                        
                        connectedDMR = mydmr.ConnectedDevice;
                        // Removing before adding prevents a second subscription if this device was
                        // attached earlier.
                        connectedDMR.PropertyChanged -= new PropertyChangedEventHandler(connectedDMR_PropertyChanged);
                        connectedDMR.PropertyChanged += new PropertyChangedEventHandler(connectedDMR_PropertyChanged);
                        SetDMRText();
                    }
                }
                // With no connected device, the status returns to the default list text in gray.
                if (mydmr.ConnectedDevice == null)
                {
                    DMRStatus = AppResources.NwwpDLNAConnectionScreenDLNADeviceListItem2Text;
                    DMRStatusColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
                }
            }
        }

        void connectedDMR_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Connection")
            {
                SetDMRText();
            }
            else if (e.PropertyName == "ConnectionColor")
            {
                 if (ConnectedDMR != null)
                {
                    DMRStatusColor = ConnectedDMR.ConnectionColor;
                }
                else
                {
                    DMRStatusColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
                }
            }
        }
        
        public override void ViewOnNavigatedFrom(NavigationEventArgs e)
        {
            // Only dmr_PropertyChanged is detached here. The DMREventHandler and connected-device
            // subscriptions stay and are kept single by the remove-then-add on the next
            // ViewOnNavigatedTo.
            mydmr.PropertyChanged -= new PropertyChangedEventHandler(dmr_PropertyChanged);
            base.ViewOnNavigatedFrom(e);
        }

        /// <summary>
        /// This function is usually a hookup into the CurrentState, but in the case of worker busy,
        /// a device has to show up, and needs to be switched accordingly to go to it's connecting screen.
        /// </summary>
        /// <param name="sender">Who called this function</param>
        /// <param name="collectionArgs">The change to the device list</param>
        public void DMRListCollectionChanged(object sender, NotifyCollectionChangedEventArgs collectionArgs)
        {
            // Searching is hit when the query of 0 occurs on a checkDMR anyway (see settings gui state).
            // But this side is more for when devices are actively being added (go figure).
            if (mydmr.DeviceList.Count == 0)
            {
                // An empty list only forces Searching from an active state. NoWiFi and Unknown are
                // kept, so losing WiFi is not overridden by a list change.
                if ((State != StateType.NoWiFi) && (State != StateType.Unknown))
                {
                    TransitionState(StateType.Searching);
                }
            }
            else
            {
                // PassivelyWaiting is hit by the connectionStateChange, but is also to be hit
                // when a device was added while we are not connecting.
                if ((collectionArgs.Action == NotifyCollectionChangedAction.Add) && (State != StateType.Connecting))
                {
                    // Only additions move to PassivelyWaiting, and never while Connecting.
                    // Removals that leave devices, and other actions, keep the current state.
                    TransitionState(StateType.PassivelyWaiting);
                }
            } 
        }

        /// <summary>
        /// This function is a special subsection of the other dmrEventHandler.
        /// The reason is that when the application is launched from a command line using
        /// file associations (say starting up the photo app), the state cannot be controlled
        /// to get it off of the caller and to the settings gui connect up state thing.
        /// So this wraps the other one, but handles the Connecting, Searching and Passive Waiting
        /// differently, by catching the state of the GUI when a protocol was called from the command
        /// line (it had to have been triggered when the device wasnt in a connected state).
        /// The app is still running in the background when that happens, so the GUI state can
        /// jump from that transition point by catching the state of them.
        /// </summary>
        protected override void DMREventHandler(DMREvent dmrEvent, PropertyChangedEventArgs args)
        {
            // When HandleZuneConnect reports the event as handled, this handler does nothing more.
            if (!(HandleZuneConnect(dmrEvent, args)))
            {
                DMRInformation info = dmrEvent.Info;

                if (args.PropertyName == "DMRConnection")
                {
                    // Data must be a DMRConnection for DMRConnection events. Any other type throws
                    // InvalidCastException here.
                    DMRConnection connection = (DMRConnection)dmrEvent.Data;
                    switch (connection.State)
                    {
                        default:
                            break;

                        case DMRConnection.StateType.connected:
                            TransitionState(StateType.Connected);
                            break;

                        case DMRConnection.StateType.connecting:
                            TransitionState(StateType.Connecting);
                            break;

                        case DMRConnection.StateType.disconnecting:
                            // the issue of -this- state being hit but not going away
                            // when it might actually be done with stateless issue,
                            // where it hits the GUI sometime after disconnected.
                            TransitionState(StateType.Disconnecting);
                            break;

                        case DMRConnection.StateType.disconnected:
                            // We still have devices to show, so show the list
                            if (mydmr.DeviceList.Count > 0)
                            {
                                // With an empty list the GUI searches, unless it is already in
                                // NoWiFi, which is kept.
                                TransitionState(StateType.PassivelyWaiting);
                            }
                            // We wont have devices to show, so we go into the search mode.
                            else
                            {
                                // We dont want to go into searching state if there is no WiFi.
                                if (State != StateType.NoWiFi)
                                {
                                    TransitionState(StateType.Searching);
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Resets the sharing flags when the back key is pressed.
        /// </summary>
        internal static void HandleBackKey(System.ComponentModel.CancelEventArgs args)
        {
            // The user clicked the back button from the link.
            // The sharing mode has to be reset here, otherwise sharing may be canceled and
            // the next share from a file association brings up the wrong page.
            if (PageViewModel.sharingInitiatedWithNoConnection)
            {
                // Both flags end false whatever they held. args is left untouched, so the back
                // navigation itself goes ahead.
                PageViewModel.sharingInitiatedWithNoConnection = false;
            }
            if (PageViewModel.sharingInitiatedWithConnection)
            {
                PageViewModel.sharingInitiatedWithConnection = false;
            }
        } 
        private void NotifyPropertyChanged(string info)
        {
            // Used by ConnectedDMR, DMRStatus and DMRStatusColor. The notification is queued onto
            // the UI thread, and the check is repeated when the delegate runs.
            if (HasPropertyChanged())
            {
                // handle invalid current thread exception
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    if (HasPropertyChanged())
                    {
                        SendPropertyChangedEvent(info);
                    }
                });
            }
        }
    }
}
