/*
 * Keeps one app-wide controller between the UI and the COM media-sharing interface for finding,
 * connecting to and driving network media renderers. DMRInitialize must run first: it builds the
 * device list, playlist and connection, registers for sync callbacks, reads the current Wi-Fi and
 * starts the local-server autostart worker. Callbacks from the interface arrive off the GUI
 * thread; device list changes are posted to the dispatcher, while renderer, volume, mute and sync
 * callbacks become DMREvent objects that PropertyChangedEventHandler posts to DMREventHandler on
 * the GUI thread. That handler drives the sharing state, the status-text timers and the delayed
 * sharing of a splash image while idle. Isolated storage keeps the last renderer per SSID and the
 * saved server list.
 */
namespace DlnaApplication.Model
{
    using MediaSharing;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.IO.IsolatedStorage;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Threading;
    using System.Threading;

    using DlnaApplication.Utils;

    /// <summary>
    /// Singleton reached through Instance(); it also serves as the callback object handed to the
    /// interface for device, playback and sync updates.
    /// </summary>
    public class DMR : DMREventSender, IMSDPlaybackUpdateCallbackV2, IMSDPlaybackUpdateCallback, IMSDDiscoveryUpdateCallback, IMSDSyncUpdateCallback, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Value saved in isolated storage under an SSID key, pairing a renderer's UDN with its
        /// display name.
        /// </summary>
        public struct DeviceIDNamePair
        {
            public string uid;
            public string deviceName;

            public override bool Equals(object o)
            {
                return o is DeviceIDNamePair && this.Equals((DeviceIDNamePair)o);
            }

            /// <summary>
            /// Both fields are compared with string ==, so two pairs are equal only when UDN and
            /// name match exactly, and two null fields also compare equal.
            /// </summary>
            public bool Equals(DeviceIDNamePair other)
            {
                if (this.uid != other.uid)
                {
                    return false;
                }
                if (this.deviceName != other.deviceName)
                {
                    return false;
                }
                return true;
            }

            public static bool operator ==(DeviceIDNamePair pair1, DeviceIDNamePair pair2)
            {
                return pair1.Equals(pair2);
            }

            public static bool operator !=(DeviceIDNamePair pair1, DeviceIDNamePair pair2)
            {
                return !pair1.Equals(pair2);
            }

            /// <summary>
            /// XOR of the two string hashes, consistent with Equals since equal pairs have equal
            /// strings.
            /// </summary>
            public override int GetHashCode()
            {
                return this.uid.GetHashCode() ^ this.deviceName.GetHashCode();
            }
        }

        /// <summary>
        /// Selects which delayed status-text change SetDMRStatusTextTimer schedules and how long it
        /// waits.
        /// </summary>
        private enum dmrStatusTextTimerType
        {
            Disconnected,
            Connecting,
            ProblemConnecting
        }

        /// <summary>
        /// Created lazily by Instance(); the constructor does no setup, so DMRInitialize has to be
        /// called before other members are used.
        /// </summary>
        public static DMR instance;
        /// <summary>
        /// Set before the background registration thread starts and reset to false by that thread
        /// if registration throws, so it can read true while registration is still running.
        /// </summary>
        private bool dmrRegisteredForDeviceUpdates = false;
        /// <summary>
        /// Also read by HandleAppActivation to decide whether playback updates should be restored
        /// after the app comes back.
        /// </summary>
        private bool dmrRegisteredForPlaybackUpdates = false;

        /// <summary>
        /// Backing store for both the per-SSID renderer pairs and the "Server" list; each setter
        /// calls Save right after changing it.
        /// </summary>
        private IsolatedStorageSettings applicationSettings = IsolatedStorageSettings.ApplicationSettings;

        public DMRConnection dmrConnection;
        /// <summary>
        /// Device whose label the pending status-text timer will update; cleared to null when that
        /// timer fires.
        /// </summary>
        private DMRInformation dmrInfoForStatusTimer;
        /// <summary>
        /// One-shot timer; at most one is pending because SetDMRStatusTextTimer disposes the
        /// previous one before making a new one.
        /// </summary>
        private Timer dmrStatusTextChangeTimer;

        /// <summary>
        /// Remembered so SetDMRListChangedHandler can detach the previous UI handler before
        /// attaching a new one.
        /// </summary>
        private NotifyCollectionChangedEventHandler guiDMRListChangeHandler = null;

        public event PropertyChangedEventHandler PropertyChanged;

        private BackgroundWorker autostartWorker;

        /// <summary>
        /// Subscribed by DMRInitialize with DMREventHandler; invoked only through the dispatcher
        /// from PropertyChangedEventHandler.
        /// </summary>
        public event DMREventHandler EventHandler;

        /// <summary>
        /// Bridge from callback threads to the GUI thread: reads the sender's Event at call time
        /// and posts the handler with that value captured, so two calls in a row each deliver their
        /// own event. Nothing is posted when no handler is attached or Event is null. The sender
        /// has to be a DMREventSender or the cast throws.
        /// </summary>
        public void PropertyChangedEventHandler(Object sender, PropertyChangedEventArgs args)
        {
            DMREventSender self = (DMREventSender)sender;
            DMREvent dmrEvent;

            dmrEvent = self.Event;

            if (EventHandler != null && dmrEvent != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    EventHandler(dmrEvent, args);
                });
            }
        }

        private DMRList dmrDeviceList;
        /// <summary>
        /// Setting this property raises a change named "DeviceNameList", posted to the GUI thread;
        /// RefreshWiFiSSID reassigns the same list just to raise it.
        /// </summary>
        public DMRList DeviceList
        {
            get
            {
                return this.dmrDeviceList;
            }

            set
            {
                this.dmrDeviceList = value;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("DeviceNameList"));
                    }
                });
            }
        }

        private DMRPlaylist dmrPlaylist;
        internal DMRPlaylist Playlist
        {
            get
            {
                return this.dmrPlaylist;
            }
        }

        private DMRSharingStatus sharingStatus = new DMRSharingStatus();
        public DMRSharingStatus SharingStatus
        {
            get
            {
                return this.sharingStatus;
            }
        }

        /// <summary>
        /// Reports disconnected before DMRInitialize has created the connection.
        /// </summary>
        public DMRConnection.StateType ConnectionState
        {
            get
            {
                if (this.dmrConnection == null)
                {
                    return DMRConnection.StateType.disconnected;
                }
                else
                {
                    return this.dmrConnection.State;
                }
            }
        }

        public DMRInformation ConnectedDevice
        {
            get
            {
                if (this.dmrConnection != null)
                {
                    return this.dmrConnection.DMRInfo;
                }
                else
                {
                    return null;
                }
            }
        }

        // Renderer states as the playback callback reports them (the values of MediaSharing.RenderState)
        public const uint STATE_IDLE = (uint)RenderState.STOPPED;
        public const uint STATE_PLAYING = (uint)RenderState.PLAYING;
        public const uint STATE_STOPPED = (uint)RenderState.TRANSITIONING;
        public const uint STATE_PAUSED = (uint)RenderState.PAUSED;
        public const uint STATE_TRACK_END = (uint)RenderState.NEXT_TRACK;

        /// <summary>
        /// Asks the interface directly rather than the connection; when the COM call throws, the
        /// initial 0 is returned instead of a renderer state.
        /// </summary>
        public static uint State
        {
            get
            {
                uint state = 0;

                try
                {
                    MediaComBridge.mediaShareInterface.GetRenderState(out state);
                }
                catch (COMException) { }

                return state;
            }
        }

        /// <summary>
        /// Created on the first ShareNokiaLogo call and reused afterwards.
        /// </summary>
        private BackgroundWorker dmrWorker;

        private string currentSSID;
        public string CurrentSSID
        {
            get
            {
                return this.currentSSID;
            }

            private set
            {
                currentSSID = value;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("CurrentSSID"));
                    }
                });
            }
        }

        private string currentBSSID;
        public string CurrentBSSID
        {
            get
            {
                return this.currentBSSID;
            }

            private set
            {
                currentBSSID = value;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("CurrentBSSID"));
                    }
                });
            }
        }

        private bool syncActive = false;
        public bool SyncActive
        {
            get
            {
                return this.syncActive;
            }
        }

        /// <summary>
        /// True from the moment a logo share is queued until ResetShareNokiaLogo or
        /// CancelShareNokiaLogo clears it; while true, ShareNokiaLogo does nothing.
        /// </summary>
        private bool nokiaLogoSharing = false;
        /// <summary>
        /// When true, a STOPPED renderer state no longer starts the delayed logo share.
        /// </summary>
        public bool DontShareLogo = false;
        private ExternalImage nokiaLogo = null;
        /// <summary>
        /// Makes the worker send the logo to the renderer only once per share request, even if the
        /// worker runs again before a reset.
        /// </summary>
        private bool nokiaLogoDmrShareRequestMade;
        /// <summary>
        /// Fires once, logoTimeoutMins after the logo is shown, and cancels the logo share.
        /// </summary>
        private Timer logoTimeoutTimer = null;
        private long logoTimeoutMins = 1;
        private Uri logoImageUri = new Uri(@"DlnaApplication;component/Resources/PlayTo_Splash_Landscape_1080P.jpg", UriKind.Relative);
        /// <summary>
        /// DispatcherTimer, so its Tick runs on the GUI thread; it is used once and then set to
        /// null by ShareNokiaLogoOnStopTimout.
        /// </summary>
        private DispatcherTimer dmrShareNokiaLogoTimer = null;

        private DMR() { }

        public static DMR Instance()
        {
            if (instance == null)
            {
                instance = new DMR();
            }

            return instance;
        }

        /// <summary>
        /// The order matters: the list exists before RefreshWiFiSSID so a changed network can clear
        /// it, and the bridge is initialized before the playlist and connection that use its
        /// interface. Device callbacks are registered only when an SSID was read and Wi-Fi is on.
        /// The autostart worker runs in the background and only writes trace output when it
        /// finishes.
        /// </summary>
        public void DMRInitialize()
        {
            dmrDeviceList = new DMRList();
            MediaComBridge.Initialize();

            dmrPlaylist = new DMRPlaylist(MediaComBridge.mediaShareInterface);
            dmrConnection = new DMRConnection(PropertyChangedEventHandler);
            dmrConnection.PropertyChanged += dmrConnection_PropertyChanged;

            MediaComBridge.mediaShareInterface.RegisterForSyncUpdate(this);

            autostartWorker = new BackgroundWorker();
            autostartWorker.WorkerReportsProgress = false;
            autostartWorker.WorkerSupportsCancellation = false;
            autostartWorker.DoWork += new DoWorkEventHandler(autoStartRequest);
            autostartWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(autoStartComplete);

            // Refresh WiFi info to retrieve current SSID
            string wifiSSID = null;
            RefreshWiFiSSID(out wifiSSID);
            // Only register for device callbacks if we have a network to register for
            if (wifiSSID != null && AppUtils.IsWiFiEnabled)
            {
                RegisterForDeviceUpdateCallback();
            }
            autostartWorker.RunWorkerAsync();

            this.EventHandler += new DMREventHandler(this.DMREventHandler);
        }

        /// <summary>
        /// Turns the connection's DMRInfo change into a ConnectedDevice change for bindings, posted
        /// to the GUI thread.
        /// </summary>
        private void dmrConnection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "DMRInfo")
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        if (PropertyChanged != null)
                        {
                            PropertyChanged(this, new PropertyChangedEventArgs("ConnectedDevice"));
                        }
                    });
            }
        }

        /// <summary>
        /// The finalizer passes false, so only the unmanaged teardown in Dispose runs: stopping
        /// playback, unregistering callbacks and shutting the interface down.
        /// </summary>
        ~DMR()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Reuses a renderer connection that is already up instead of making a new one; when
        /// CheckForAlreadyConnectedDMR reports one, its information is added to the device list.
        /// </summary>
        public void AutoConnectToLastDMR()
        {
            // A local, not the field: RefreshWiFiSSID compares what it reads with currentSSID
            string wifiSSID = null;
            RefreshWiFiSSID(out wifiSSID);

            // Check if connection is in progress, don't start a new one
            // On WP 7.5 their could be a new connection starting from MX
            if (this.dmrConnection != null && this.dmrConnection.State != DMRConnection.StateType.disconnected)
            {
                return;
            }

            if (currentSSID != null)
            {
                DMRInformation dmrInfo = null;
                if (this.dmrConnection.CheckForAlreadyConnectedDMR(out dmrInfo))
                {
                    DMR.Instance().DeviceList.AddItem(dmrInfo);
                }
            }

        }

        /// <summary>
        /// At most one UI handler is attached through this method at a time. When the list does not
        /// exist yet, the handler is only remembered and is not attached.
        /// </summary>
        public void SetDMRListChangedHandler(NotifyCollectionChangedEventHandler handler)
        {
            // Remove old handler
            if (this.guiDMRListChangeHandler != null)
            {
                this.dmrDeviceList.CollectionChanged -= this.guiDMRListChangeHandler;
                this.guiDMRListChangeHandler = null;
            }

            if (this.dmrDeviceList != null)
            {
                this.dmrDeviceList.CollectionChanged += handler;
            }

            this.guiDMRListChangeHandler = handler;
        }

        public bool CheckConnectionState()
        {
            // Not connected while the engine is not up yet (a start from the Pictures hub asks before it is)
            return dmrConnection != null && dmrConnection.CheckConnectionState();
        }

        /// <summary>
        /// forceRegister makes it register again even when already registered, as after a search
        /// ends. The list is cleared before the thread starts, so devices found on a previous
        /// registration never linger; DeviceAdded then fills it again.
        /// </summary>
        public void RegisterForDeviceUpdateCallback(bool forceRegister = false)
        {
            // If we're already registered for device updates, we don't need to reregister
            if (!this.dmrRegisteredForDeviceUpdates || forceRegister)
            {
                this.dmrRegisteredForDeviceUpdates = true;
                // Clear old device names
                this.dmrDeviceList.Clear();

                // Registration is done on another thread as some registration activities
                // can take more than a second blocking the GUI.
                ThreadStart startDMRThreadDelegate = delegate()
                {
                    try
                    {
                        int start = Environment.TickCount;
                        DebugUtils.printTrace("start RegisterForDeviceUpdate: " + start);
                        MediaComBridge.mediaShareInterface.RegisterForDeviceUpdate(this);
                        int stop = Environment.TickCount;
                        DebugUtils.printTrace("stopped RegisterForDeviceUpdate: " + stop);

                        DebugUtils.printTrace("RegisterForDeviceUpdate tickcount: " + (stop - start));
                    }
                    catch (COMException)
                    {
                        this.dmrRegisteredForDeviceUpdates = false;
                    }
                    catch (DMRException)
                    {
                        this.dmrRegisteredForDeviceUpdates = false;
                    }
                    catch(NullReferenceException)
                    {
                        // Some platform versions do not allow DeviceRegister so we just drive on without DMP support on this platform.
                        this.dmrRegisteredForDeviceUpdates = false;
                    }
                };

                Thread startDMRThread = new Thread(startDMRThreadDelegate);
                startDMRThread.Name = "DMRRegisterThread";
                startDMRThread.Start();
            }
        }

        /// <summary>
        /// The unregister call happens only when the flag says registration went ahead; a COM
        /// failure here leaves the flag true.
        /// </summary>
        public void UnregisterForDeviceUpdateCallback()
        {
            if (this.dmrRegisteredForDeviceUpdates)
            {
                MediaComBridge.mediaShareInterface.UnregisterDeviceUpdate();
                this.dmrRegisteredForDeviceUpdates = false;
            }
        }

        /// <summary>
        /// The flag becomes true only after the COM call returns; a COMException leaves it false,
        /// so HandleAppActivation will not try to restore playback updates.
        /// </summary>
        public void RegisterForPlaybackUpdateCallback()
        {
            try
            {
                int start = Environment.TickCount;
                DebugUtils.printTrace("start RegisterForPlaybackUpdate: " + start);
                MediaComBridge.mediaShareInterface.RegisterForPlaybackUpdate(this);
                int stop = Environment.TickCount;
                DebugUtils.printTrace("stopped RegisterForPlaybackUpdate: " + stop);

                DebugUtils.printTrace("RegisterForPlaybackUpdate tickcount: " + (stop - start));

                this.dmrRegisteredForPlaybackUpdates = true;
            }
            catch (COMException)
            {
                this.dmrRegisteredForPlaybackUpdates = false;
            }
        }
        /// <summary>
        /// Called with no check of the flag, both when a connection ends and during Dispose.
        /// </summary>
        public void UnregisterForPlaybackUpdateCallback()
        {
            int start = Environment.TickCount;
            DebugUtils.printTrace("start UnregisterForPlaybackUpdate: " + start);
            MediaComBridge.mediaShareInterface.UnregisterPlaybackUpdate();
            int stop = Environment.TickCount;
            DebugUtils.printTrace("stopped UnregisterForPlaybackUpdate: " + stop);
            DebugUtils.printTrace("UnregisterForPlaybackUpdate: " + (stop - start));
            this.dmrRegisteredForPlaybackUpdates = false;
        }

        
        /// <summary>
        /// Playback updates are unregistered through the interface directly, not
        /// UnregisterForPlaybackUpdateCallback, so dmrRegisteredForPlaybackUpdates stays true and
        /// HandleAppActivation knows to register them again. Device updates go through the method,
        /// which clears their flag.
        /// </summary>
        public void HandleAppDeactivation()
        {
            if (MediaComBridge.mediaShareInterface != null)
            {
                if (this.dmrRegisteredForDeviceUpdates)
                {
                    UnregisterForDeviceUpdateCallback();
                }
                if (this.dmrRegisteredForPlaybackUpdates)
                {
                    MediaComBridge.mediaShareInterface.UnregisterPlaybackUpdate();
                }
                MediaComBridge.mediaShareInterface.UnregisterSyncUpdate();
            }
        }

        /// <summary>
        /// The bridge is initialized again if deactivation or disposal left it null. Playback
        /// updates are restored only when they were active before, and sync updates are always
        /// registered again.
        /// </summary>
        public void HandleAppActivation(bool skipDeviceCallbackRegistration)
        {
            if (MediaComBridge.mediaShareInterface == null)
            {
                MediaComBridge.Initialize();
            }
            // Only register for device callbacks if we have a network to register for
            if (!skipDeviceCallbackRegistration)
            {
                RegisterForDeviceUpdateCallback();
            }
            if (this.dmrRegisteredForPlaybackUpdates)
            {
                try
                {
                    int start = Environment.TickCount;
                    DebugUtils.printTrace("start HandleAppActivation.RegisterForPlaybackUpdate: " + start);
                    MediaComBridge.mediaShareInterface.RegisterForPlaybackUpdate(this);
                    int stop = Environment.TickCount;
                    DebugUtils.printTrace("stopped HandleAppActivation.RegisterForPlaybackUpdate: " + stop);
                    DebugUtils.printTrace("HandleAppActivation.RegisterForPlaybackUpdate tickcount: " + (stop - start));
                }
                catch (COMException)
                {
                    this.dmrRegisteredForPlaybackUpdates = false;
                }
            }
            int start2 = Environment.TickCount;
            DebugUtils.printTrace("start HandleAppActivation.RegisterForSyncUpdate: " + start2);
            MediaComBridge.mediaShareInterface.RegisterForSyncUpdate(this);
            int stop2 = Environment.TickCount;
            DebugUtils.printTrace("stopped HandleAppActivation.RegisterForSyncUpdate: " + stop2);

            DebugUtils.printTrace("HandleAppActivation.RegisterForSyncUpdate tickcount: " + (stop2 - start2));
        }

        /// <summary>
        /// Returns the SSID through the out parameter and stores SSID and BSSID in the properties.
        /// With Wi-Fi off both are set to null at once. A COM or null-reference failure sets SSID
        /// to null while BSSID stays null.
        /// </summary>
        public void RefreshWiFiSSID(out string SSID)
        {
            string bssid = null;

            if (!AppUtils.IsWiFiEnabled)
            {
                this.CurrentSSID = SSID = null;
                this.CurrentBSSID = null;
                return;
            }

            try
            {
                MediaComBridge.mediaShareInterface.GetConnectedWifiEx(out SSID, out bssid);
            }
            catch (COMException)
            {
                SSID = null;
            }
            catch (NullReferenceException)
            {
                SSID = null;
            }

            // The new SSID is compared with currentSSID before the properties are updated below;
            // setting CurrentSSID first would hide the change. For example, moving from network A
            // to network B, or losing the network so SSID is null, posts a clear of the device
            // list.
            if (this.dmrDeviceList != null)
            {
                if (SSID == null || (SSID != this.currentSSID))
                {
                    // We have lost the wifi connection or changed WN's, so clear existing names
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        this.dmrDeviceList.Clear();
                    });
                }
                // Only a list that DMRInitialize has made: Settings' worker may get here before it runs
                this.DeviceList = this.dmrDeviceList;
            }

            this.CurrentSSID = SSID;
            this.CurrentBSSID = bssid;
        }

        /// <summary>
        /// Runs on the autostart worker thread. When the local server is stopped, the
        /// allowed-network list is emptied and rebuilt from the saved server list, and the server
        /// is started for each saved entry whose BSSID matches the current one and is allowed. When
        /// the server is running and the BSSID has changed since the last refresh, the server is
        /// stopped. Because running is never read again, a server stopped here is not restarted in
        /// the same pass.
        /// </summary>
        private void autoStartRequest(object sender, DoWorkEventArgs e)
        {
            bool running = false;
            MediaComBridge.mediaShareInterface.LocalServerGetStatus(out running);
            string ssid, newBssid;
            bool wifiAvailable = AppUtils.IsWiFiEnabled;
            MediaComBridge.mediaShareInterface.GetConnectedWifiEx(out ssid, out newBssid);
            if (!running)
            {
                // refresh allow network list
                try
                {
                    uint numberList;
                    string listOfAllowedWifiProfiles;
                    MediaComBridge.mediaShareInterface.LocalServerGetAllowedNetworkList(out numberList, out listOfAllowedWifiProfiles);
                    DebugUtils.printConsole("AutoStart: Number: " + numberList + ", listOfProfiles: " + listOfAllowedWifiProfiles);

                    // Splits the returned profile string; the resulting names are not used in what
                    // follows.
                    string[] tempNames = MediaComConverters.CleanNames(listOfAllowedWifiProfiles, false);
                    // Delete all current network names
                    for (int i = 0; i < numberList; i++)
                    {
                        MediaComBridge.mediaShareInterface.LocalServerRemoveAllowedNetwork((uint)i);
                    }
                }
                catch (COMException)
                {
                }
                catch (ArgumentException)
                {
                }
            }
            // server not running and not wifi, move on
            // server running, not wifi, stop server
            DebugUtils.printConsole("AutoStart: BSSID: " + this.CurrentBSSID + ", NEW: " + newBssid);
            // Both values may be null; with Wi-Fi off, newBssid null and CurrentBSSID null compare
            // equal, so the server is left running.
            if (this.CurrentBSSID != newBssid)
            {
                // Check server
                if (running)
                {
                    try
                    {
                        MediaComBridge.mediaShareInterface.LocalServerStop();
                    }
                    catch (COMException)
                    {
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
            if (!running)
            {
                if (wifiAvailable)
                {
                    //process allowed networks
                    ObservableCollection<ServerItem> list = (ObservableCollection<ServerItem>)GetServerList();

                    // Add networks
                    if (list != null)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            try
                            {
                                // Start is called after each matching entry is added, so several
                                // entries with the same BSSID call LocalServerStart several times.
                                if ((list[i].Bssid == newBssid) && (list[i].Allowed))
                                {
                                    DebugUtils.printConsole("AutoStart: Add SSID: " + list[i].Ssid + ", Profile: " + list[i].Bssid);
                                    MediaComBridge.mediaShareInterface.LocalServerAddAllowedNetwork(list[i].Ssid, list[i].Bssid);
                                    MediaComBridge.mediaShareInterface.LocalServerStart();
                                }
                            }
                            catch (COMException)
                            {
                            }

                            DebugUtils.printConsole("Added SSID: " + list[i].Ssid + ", Profile: " + list[i].Bssid);
                        }

                    }

                }
            }
        }

        private void autoStartComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            DebugUtils.printConsole("AutoStart: Complete");
        }

        /// <summary>
        /// Only a disconnected or connected state passes both checks; a request made while
        /// connecting or disconnecting is ignored.
        /// </summary>
        public void Connect(DMRInformation dmrInfo)
        {
            // If connecting or disconnecting, ignore connect request.
            if (this.dmrConnection.State != DMRConnection.StateType.connecting)
            {
                if (this.dmrConnection.State == DMRConnection.StateType.disconnecting)
                {
                    return;
                }

                this.dmrConnection.Connect(dmrInfo);
            }
        }

        /// <summary>
        /// With the default true the renderer session is actually closed; false is passed from
        /// device removal and renderer errors, where the connection only needs to change state.
        /// </summary>
        public void Disconnect(bool actuallyDisconnect = true)
        {
            this.dmrConnection.Disconnect(actuallyDisconnect, DMRConnection.ErrorType.none);
        }

        public static void Play()
        {
            MediaComBridge.mediaShareInterface.MediaControl(MediaCommand.Play, 1);
        }

        public static void Pause()
        {
            MediaComBridge.mediaShareInterface.MediaControl(MediaCommand.Pause, 0);
        }

        /// <summary>
        /// Sharing state is set to NotSharing before the stop command, so it reads not sharing even
        /// if the COM call throws.
        /// </summary>
        public void Stop()
        {
            this.SharingStatus.State = DMRSharingStatus.ShareState.NotSharing;
            MediaComBridge.mediaShareInterface.MediaControl(MediaCommand.Stop, 0);
        }

        public static void Seek(int target)
        {
            MediaComBridge.mediaShareInterface.MediaControl(MediaCommand.Seek, target);
        }

        internal static void UpdatePlaytime(out int timeplayed)
        {
            MediaComBridge.mediaShareInterface.GetPlaytime(out timeplayed);
        }

        /// <summary>
        /// Reads the UDN saved for this SSID, which CheckForAutoconnectOnAddedDevice compares with
        /// newly found devices; null when the SSID is null or nothing is saved for it.
        /// </summary>
        public string GetDMRForSSID(string ssid)
        {
            if (ssid != null && this.applicationSettings.Contains(ssid))
            {
                return ((DeviceIDNamePair)this.applicationSettings[ssid]).uid;
            }

            return null;
        }

        public string GetDMRNameForSSID(string ssid)
        {
            if (ssid != null && this.applicationSettings.Contains(ssid))
            {
                return ((DeviceIDNamePair)this.applicationSettings[ssid]).deviceName;
            }

            return null;
        }

        /// <summary>
        /// Keyed by currentSSID, not by a parameter. A null udn removes the saved pair for this
        /// network, and a non-null udn adds or replaces it. Save is called in every case, including
        /// when nothing changed.
        /// </summary>
        public void SetDMRForSSID(string udn, string deviceName)
        {
            DeviceIDNamePair dinp;
            dinp.uid = udn;
            dinp.deviceName = deviceName;

            if (this.applicationSettings.Contains(this.currentSSID))
            {
                if (udn != null)
                {
                    this.applicationSettings[this.currentSSID] = dinp;
                }
                else
                {
                    this.applicationSettings.Remove(this.currentSSID);
                }
            }
            else
            {
                if (udn != null)
                {
                    this.applicationSettings.Add(this.currentSSID, dinp);
                }
            }

            this.applicationSettings.Save();
        }

        public object GetServerList()
        {
            if (this.applicationSettings.Contains("Server"))
            {
                return this.applicationSettings["Server"];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same add, replace or remove rule as SetDMRForSSID, under the single key "Server";
        /// passing null removes the saved list.
        /// </summary>
        public void SetServerList(object serverCollection)
        {
            if (this.applicationSettings.Contains("Server"))
            {
                if (serverCollection != null)
                {
                    this.applicationSettings["Server"] = serverCollection;
                }
                else
                {
                    this.applicationSettings.Remove("Server");
                }
            }
            else
            {
                if (serverCollection != null)
                {
                    this.applicationSettings.Add("Server", serverCollection);
                }
            }

            this.applicationSettings.Save();
        }

        /// <summary>
        /// Replaces any pending status timer with a one-shot timer: 2000 ms after a disconnect,
        /// 10000 ms while connecting and 5000 ms after a failed connection. The period is
        /// Timeout.Infinite, so the callback runs once on a thread-pool thread and passes the type
        /// through as state.
        /// </summary>
        private void SetDMRStatusTextTimer(DMRInformation dmrInfo, dmrStatusTextTimerType type)
        {
            const int timerSetDisconnected =  2000;
            const int timerSetConnecting = 10000;
            const int timerSetProblemConnecting = 5000;

            int millisecondTimer = 0;

            this.dmrInfoForStatusTimer = dmrInfo;

            if (this.dmrStatusTextChangeTimer != null)
            {
                this.dmrStatusTextChangeTimer.Dispose();
                this.dmrStatusTextChangeTimer = null;
            }

            switch (type)
            {
                case dmrStatusTextTimerType.Disconnected:
                    millisecondTimer = timerSetDisconnected;
                    break;

                case dmrStatusTextTimerType.Connecting:
                    millisecondTimer = timerSetConnecting;
                    break;

                case dmrStatusTextTimerType.ProblemConnecting:
                    millisecondTimer = timerSetProblemConnecting;
                    break;
            }

            this.dmrStatusTextChangeTimer = new Timer(new System.Threading.TimerCallback(this.DMRStatusTextTimerCallback), type, millisecondTimer, Timeout.Infinite);
        }

        /// <summary>
        /// Called by the interface off the GUI thread, so all work is posted to the dispatcher. If
        /// the added UDN is the connected device, the connection's own DMRInfo instance is reused
        /// so its status text and color stay as they are; a new instance is built only for other
        /// devices.
        /// </summary>
        public void DeviceAdded(string deviceUDN, string friendlyName)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                DMRInformation info;
                if (this.dmrConnection != null && this.dmrConnection.DMRInfo != null && this.dmrConnection.DMRInfo.DeviceUDN == deviceUDN)
                {
                    // We are connected to this device, therefore we have already connected and this is a  
                    // refresh in the service device.  This will destroy our connecting message, so we 
                    // use the already defined handle in the dmrConnection. 
                    info = this.dmrConnection.DMRInfo;
                }
                else
                {
                    info = new DMRInformation(friendlyName, deviceUDN);
                }

                if (!this.dmrDeviceList.Contains(info))
                {
                    this.dmrDeviceList.AddItem(info);
                }

                // Runs even when the device was already listed, so the remembered renderer for
                // this SSID can be reconnected after a rediscovery.
                CheckForAutoconnectOnAddedDevice(info);
            });
        }

        /// <summary>
        /// Only the first entry with a matching UDN is handled. A device that is not connected is
        /// removed at once; the connected device stays listed, flagged, until
        /// DMRStatusTextTimerCallback removes it after the disconnect text has been shown.
        /// </summary>
        public void DeviceRemoved(string deviceUDN)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                for (int i = 0; i < this.dmrDeviceList.Count; i++)
                {
                    if (this.dmrDeviceList[i].DeviceUDN == deviceUDN)
                    {
                        if (this.dmrConnection.DMRInfo != null && this.dmrDeviceList[i].DeviceUDN == this.dmrConnection.DMRInfo.DeviceUDN)
                        {
                            ResetShareNokiaLogo();
                            // The connected device is being removed
                            // this does not have to be on the GUI thread call
                            if (this.dmrConnection.State == DMRConnection.StateType.connecting)
                            {
                                // The removed error makes the disconnected branch of
                                // DMREventHandler show the problem-connecting text instead of the
                                // plain disconnected text.
                                this.dmrConnection.Disconnect(false, DMRConnection.ErrorType.removed);
                            }
                            else
                            {
                                this.dmrConnection.Disconnect(false);
                            }

                            // Flag for later removal when connection ends
                            this.dmrDeviceList[i].flagForRemove = true;
                        }
                        else
                        {
                            this.dmrDeviceList.RemoveAt(i);
                        }

                        break;
                    }
                }
            });
        }

        /// <summary>
        /// A finished device search clears the registration flag and, when a network is known,
        /// registers again on the GUI thread so discovery keeps going.
        /// </summary>
        public void SearchTerminated()
        {
            this.dmrRegisteredForDeviceUpdates = false;
            if (this.currentSSID != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    this.RegisterForDeviceUpdateCallback();
                });
            }
        }

        /// <summary>
        /// Ignored while the logo is being shown silently. A STOPPED state during auto-advancing
        /// music that is being shared counts as a track change: the next item is played and a
        /// NEXT_TRACK event goes out first. The raw state is then also sent unless it is STOPPED
        /// and the last shared item is a photo or does not exist. IgnoreStopEvent lasts for a
        /// single STOPPED state and is cleared here.
        /// </summary>
        public void RendererStateUpdate(uint rendererState)
        {         
            if (!this.dmrPlaylist.SilentPlaying)
            {
                // Handles stop events that are actually from track to track transitions
                if (rendererState == (uint)MediaSharing.RenderState.STOPPED &&
                    this.dmrPlaylist.AutoAdvancing &&
                        this.dmrPlaylist.CurrentMediaType == MediaType.Music &&
                            !this.dmrPlaylist.IgnoreStopEvent &&
                                AppUtils.GetAllowSharing() &&
                                    this.sharingStatus.Sharing)
                {
                    this.dmrPlaylist.PlayNext();
                    // dmrEvent is set before each PropertyChangedEventHandler call, and the
                    // property name passed along tells DMREventHandler how to read the event's
                    // Data.
                    dmrEvent = new DMREvent(this.dmrConnection.DMRInfo, (uint)MediaSharing.RenderState.NEXT_TRACK);
                    this.PropertyChangedEventHandler(this, new PropertyChangedEventArgs("DMRState"));
                }
                if (rendererState != (uint)MediaSharing.RenderState.STOPPED || (SharingStatus.LastSuccessfullyShared != null && SharingStatus.LastSuccessfullyShared.MediaType != MediaItemBase.MediaExtendedType.Photo))
                {
                    dmrEvent = new DMREvent(this.dmrConnection.DMRInfo, rendererState);
                    this.PropertyChangedEventHandler(this, new PropertyChangedEventArgs("DMRState"));
                }

                if (rendererState == (uint)MediaSharing.RenderState.STOPPED && this.dmrPlaylist.IgnoreStopEvent)
                {
                    this.dmrPlaylist.IgnoreStopEvent = false;
                }

            }

        }

        /// <summary>
        /// Records the new index in the recents list before telling the UI which playlist entry is
        /// now playing.
        /// </summary>
        public void PlaylistIndexUpdate(int playlistIndex)
        {
            this.dmrPlaylist.AddItemToRecents(playlistIndex);
            dmrEvent = new DMREvent(this.dmrConnection.DMRInfo, playlistIndex);
            this.PropertyChangedEventHandler(this, new PropertyChangedEventArgs("DMRPlaylistIndex"));
        }

        /// <summary>
        /// Sharing state is reset even during a silent logo play; only the error event is held back
        /// in that case.
        /// </summary>
        public void MediaError(uint mediaId)
        {
            // Reset our state
            this.SharingStatus.State = DMRSharingStatus.ShareState.NotSharing;
            if (this.dmrPlaylist != null && !this.dmrPlaylist.SilentPlaying)
            {
                dmrEvent = new DMREvent(this.dmrConnection.DMRInfo, mediaId);
                this.PropertyChangedEventHandler(this, new PropertyChangedEventArgs("DMRMediaError"));
            }
        }

        /// <summary>
        /// Posted to the GUI thread; false means the session is only marked disconnected and no
        /// explicit close is sent.
        /// </summary>
        public void RendererDisconnect() //Called when the DMR is disconnected because of an error
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                this.SharingStatus.State = DMRSharingStatus.ShareState.NotSharing;
                this.dmrConnection.Disconnect(false);
            });
        }

        public void VolumeUpdate(ushort volume)
        {
            dmrEvent = new DMREvent(this.dmrConnection.DMRInfo, volume);
            this.PropertyChangedEventHandler(this, new PropertyChangedEventArgs("DMRVolume"));
        }

        public void MuteUpdate(bool mute)
        {
            dmrEvent = new DMREvent(this.dmrConnection.DMRInfo, mute);
            this.PropertyChangedEventHandler(this, new PropertyChangedEventArgs("DMRMute"));
        }

        /// <summary>
        /// The flag is stored before the event is built, so SyncActive is updated even if building
        /// or sending the event throws and is caught.
        /// </summary>
        public void SyncStateChanged(bool syncActive)
        {
            try
            {
                this.syncActive = syncActive;
                dmrEvent = new DMREvent(this.dmrConnection.DMRInfo, syncActive);
                this.PropertyChangedEventHandler(this, new PropertyChangedEventArgs("SyncState"));
            }
            catch (NullReferenceException)
            {
                // Some platform versions do not call MMS correctly.
            }
        }

        /// <summary>
        /// Runs on the GUI thread through the dispatcher. "DMRState" events drive the sharing state
        /// and the idle-logo timer; "DMRConnection" events update the device's label, color and
        /// status timer. Renderer states are ignored while the logo plays silently, and events with
        /// no device information are dropped.
        /// </summary>
        private void DMREventHandler(DMREvent dmrEvent, PropertyChangedEventArgs args)
        {
            if (dmrEvent.Info == null) { return; }
            DMRInformation dmrInfo = dmrEvent.Info;

            if (this.dmrPlaylist == null || (this.dmrPlaylist.SilentPlaying && args.PropertyName == "DMRState")) { return; }

            if (args.PropertyName == "DMRState")
            {
                uint returnState = (uint)dmrEvent.Data;

                // STOPPED starts a 5-second timer that shares the logo if the renderer is still
                // idle when it ticks. An existing timer is restarted and keeps the interval it was
                // made with, so one made at connect time stays at 3 seconds.
                if (returnState == (uint)RenderState.STOPPED)
                {
                    this.SharingStatus.State = DMRSharingStatus.ShareState.NotSharing;
                    if (!DontShareLogo)
                    {
                        if (this.dmrShareNokiaLogoTimer == null)
                        {
                            this.dmrShareNokiaLogoTimer = new DispatcherTimer();
                            dmrShareNokiaLogoTimer.Tick += ShareNokiaLogoOnStopTimout;
                            dmrShareNokiaLogoTimer.Interval = new TimeSpan(0, 0, 5);
                        }
                        dmrShareNokiaLogoTimer.Start();
                    }
                    return;
                }
                // PLAYING records the requested folder as the one shared and cancels any pending
                // logo share. The timer is dropped only while it is enabled; a stopped timer stays
                // and is reused later.
                if (returnState == (uint)MediaSharing.RenderState.PLAYING)
                {
                    this.SharingStatus.State = DMRSharingStatus.ShareState.Sharing;
                    this.SharingStatus.LastSuccessfullySharedMediaFolder = this.SharingStatus.LastRequestedMediaFolder;

                    // We are about to do a UI operation - must do this on the GUI thread
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        if (this.SharingStatus.LastRequestedMediaFolder != null &&
                            this.SharingStatus.LastRequestedMediaFolder.MediaItem != null &&
                            this.SharingStatus.LastSuccessfullySharedMediaFolder != null)
                        {
                            this.SharingStatus.LastSuccessfullySharedMediaFolder.MediaItem.IsFolderBorderVisible = true;
                        }
                    });

                    if (this.dmrShareNokiaLogoTimer != null && this.dmrShareNokiaLogoTimer.IsEnabled)
                    {
                        this.dmrShareNokiaLogoTimer.Stop();
                        this.dmrShareNokiaLogoTimer = null;
                    }

                    // When nothing was requested or shared in this session, the renderer was
                    // already playing, so the previous session's now-playing item is loaded.
                    if (this.SharingStatus.LastRequestedItem == null && this.SharingStatus.LastSuccessfullyShared == null)
                    {
                        this.SharingStatus.GetLastSessionNowPlaying();
                    }
                    return;
                }
                // TRANSITIONING marks sharing as pending and, as with PLAYING, cancels a pending
                // logo share.
                if (returnState == (uint)MediaSharing.RenderState.TRANSITIONING)
                {
                    this.SharingStatus.State = DMRSharingStatus.ShareState.SharingPending;
                    if (this.dmrShareNokiaLogoTimer != null && this.dmrShareNokiaLogoTimer.IsEnabled)
                    {
                        this.dmrShareNokiaLogoTimer.Stop();
                        this.dmrShareNokiaLogoTimer = null;
                    }
                    return;
                }
            }

            if (args.PropertyName == "DMRConnection")
            {
                // Every device is reset to disconnected first, so only the device in this event
                // ends with a connection label.
                DeviceList.SetAllToDisconnected();
                switch (this.dmrConnection.State)
                {
                    case DMRConnection.StateType.connected:

                        dmrInfo.Connection = dmrInfo.connectedString;
                        dmrInfo.ConnectionColor = dmrInfo.connectedColor;

                        // Remembers this renderer for the current SSID, which
                        // CheckForAutoconnectOnAddedDevice uses to reconnect when it is found
                        // again.
                        this.SetDMRForSSID(dmrInfo.DeviceUDN, dmrInfo.Name);
                        this.RegisterForPlaybackUpdateCallback();

                        // The logo share is scheduled after connecting only when no sharing target
                        // has been placed in the application resources.
                        if (!Application.Current.Resources.Contains(AppUtils.SharingTargetProperty))
                        {
                            if (this.dmrShareNokiaLogoTimer == null)
                            {
                                this.dmrShareNokiaLogoTimer = new DispatcherTimer();
                                dmrShareNokiaLogoTimer.Tick += ShareNokiaLogoOnStopTimout;
                                dmrShareNokiaLogoTimer.Interval = new TimeSpan(0, 0, 3);
                            }
                            this.dmrShareNokiaLogoTimer.Start();
                        }

                        break;

                    case DMRConnection.StateType.connecting:

                        dmrInfo.Connection = dmrInfo.connectingString;
                        this.SetDMRStatusTextTimer(dmrInfo, dmrStatusTextTimerType.Connecting);

                        break;

                    case DMRConnection.StateType.disconnecting:
                        this.ResetShareNokiaLogo();
                        dmrInfo.Connection = dmrInfo.disconnectingString;
                        dmrInfo.ConnectionColor = dmrInfo.tapColor;

                        break;

                    case DMRConnection.StateType.disconnected:
                        if (this.SharingStatus.State == DMRSharingStatus.ShareState.Sharing)
                        {
                            this.SharingStatus.State = DMRSharingStatus.ShareState.NotSharing;
                        }

                        // An error such as removed shows the problem text for 5 seconds, and an
                        // ordinary disconnect shows the disconnected text for 2 seconds; in both
                        // cases the timer callback then restores the tap text.
                        if (this.dmrConnection.Error != DMRConnection.ErrorType.none)
                        {
                            dmrInfo.Connection = dmrInfo.problemConnectingString;
                            dmrInfo.ConnectionColor = dmrInfo.tapColor;
                            this.SetDMRStatusTextTimer(dmrInfo, dmrStatusTextTimerType.ProblemConnecting);
                        }
                        else
                        {
                            dmrInfo.Connection = dmrInfo.disconnectedString;
                            dmrInfo.ConnectionColor = dmrInfo.tapColor;
                            this.SetDMRStatusTextTimer(dmrInfo, dmrStatusTextTimerType.Disconnected);
                        }
                        // Playback updates end with the connection, as
                        // RegisterForPlaybackUpdateCallback started them when connected.
                        this.UnregisterForPlaybackUpdateCallback();
                        break;
                }
            }
        }

        /// <summary>
        /// Moves to the GUI thread and changes the label only if the connection is still in the
        /// state the timer was set for. For example, a Connecting timer that fires after 10 s while
        /// still connecting shows the still-connecting text, but leaves the label as it is if the
        /// connection has finished. A device flagged by DeviceRemoved is removed from the list
        /// here, and the timer and its target are then cleared.
        /// </summary>
        private void DMRStatusTextTimerCallback(object state)
        {
            dmrStatusTextTimerType timerType = (dmrStatusTextTimerType)state;

            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (this.dmrInfoForStatusTimer == null)
                {
                    return;
                }

                switch (timerType)
                {
                    case dmrStatusTextTimerType.Disconnected:
                        if (this.dmrConnection.State == DMRConnection.StateType.disconnected)
                        {
                            this.dmrInfoForStatusTimer.Connection = this.dmrInfoForStatusTimer.tapString;
                            this.dmrInfoForStatusTimer.ConnectionColor = this.dmrInfoForStatusTimer.tapColor;
                        }

                        break;

                    case dmrStatusTextTimerType.Connecting:
                        if (this.dmrConnection.State == DMRConnection.StateType.connecting)
                        {
                            this.dmrInfoForStatusTimer.Connection = this.dmrInfoForStatusTimer.stillConnectingString;
                            this.dmrInfoForStatusTimer.ConnectionColor = this.dmrInfoForStatusTimer.tapColor;
                        }

                        break;

                    case dmrStatusTextTimerType.ProblemConnecting:
                        if (this.dmrConnection.State == DMRConnection.StateType.disconnected)
                        {
                            this.dmrInfoForStatusTimer.Connection = this.dmrInfoForStatusTimer.tapString;
                            this.dmrInfoForStatusTimer.ConnectionColor = this.dmrInfoForStatusTimer.tapColor;
                        }

                        break;
                }

                // Disconnection reason has been cleared, so remove if need be
                if (this.dmrInfoForStatusTimer.flagForRemove)
                {
                    this.dmrDeviceList.Remove(this.dmrInfoForStatusTimer);
                }

                this.dmrInfoForStatusTimer = null;
                this.dmrStatusTextChangeTimer.Dispose();
                this.dmrStatusTextChangeTimer = null;
            });
        }

        /// <summary>
        /// Example: with UDN "X" saved for the current SSID, a newly added device "X" is connected
        /// if nothing else is connected; any other UDN, or a connection already in progress, is
        /// left alone.
        /// </summary>
        private void CheckForAutoconnectOnAddedDevice(DMRInformation added)
        {
            string lastDeviceUDNConnected = this.GetDMRForSSID(this.currentSSID);
            if (lastDeviceUDNConnected != null)
            {
                if (added != null && lastDeviceUDNConnected.Equals(added.DeviceUDN) && this.ConnectionState == DMRConnection.StateType.disconnected)
                {
                    this.Connect(added);
                }
            }
        }

        /// <summary>
        /// Lazily loads the splash image and the worker. The worker starts only if no share is
        /// already queued and it is not busy; nokiaLogoSharing is set before it starts so a second
        /// call in between does nothing.
        /// </summary>
        public void ShareNokiaLogo()
        {
            if (!this.nokiaLogoSharing)
            {
                if (this.nokiaLogo == null)
                {
                    this.nokiaLogo = new ExternalImage(logoImageUri);
                }

                if (this.dmrWorker == null)
                {
                    this.dmrWorker = new BackgroundWorker();
                    this.dmrWorker.WorkerReportsProgress = false;
                    this.dmrWorker.WorkerSupportsCancellation = false;
                    this.dmrWorker.DoWork += new DoWorkEventHandler(dmrWorker_DoShareNokiaLogo);
                }

                if (!this.dmrWorker.IsBusy)
                {
                    this.nokiaLogoSharing = true;
                    this.dmrWorker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Clears the share flags and timeout without sending a stop to the renderer, for when the
        /// connection is ending or the device is gone.
        /// </summary>
        public void ResetShareNokiaLogo()
        {
            this.nokiaLogoSharing = nokiaLogoDmrShareRequestMade = false;

            if (this.logoTimeoutTimer != null)
            {
                this.logoTimeoutTimer.Dispose();
                this.logoTimeoutTimer = null;
            }
            this.dmrPlaylist.SilentPlaying = false;
        }

        /// <summary>
        /// Like ResetShareNokiaLogo, but also stops the renderer when the current playlist entry is
        /// of type IntegratedPhoto. SilentPlaying stays true if PlaylistGet or the stop throws.
        /// </summary>
        public void CancelShareNokiaLogo()
        {
            this.nokiaLogoSharing = nokiaLogoDmrShareRequestMade = false;

            if (this.logoTimeoutTimer != null)
            {
                this.logoTimeoutTimer.Dispose();
                this.logoTimeoutTimer = null;
            }

            // Stop logo sharing if logo is still shared
            if (this.dmrPlaylist.SilentPlaying)
            {
                try
                {
                    string mediaid;
                    MediaType outMediaType;
                    MediaComBridge.mediaShareInterface.PlaylistGet(false, out mediaid, out outMediaType);

                    if (outMediaType == MediaType.IntegratedPhoto) { MediaComBridge.mediaShareInterface.MediaControl(MediaCommand.Stop, 0); }
                    this.dmrPlaylist.SilentPlaying = false;
                }
                catch (COMException)
                {
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread: hands the image to the playlist as a silent play and arms the
        /// timeout. With logoTimeoutMins at 1 the due time is 1 × 60 × 1000 = 60000 ms; the
        /// int.MaxValue period never comes into play because logoTimeout disposes the timer on its
        /// first call.
        /// </summary>
        void dmrWorker_DoShareNokiaLogo(object sender, DoWorkEventArgs e)
        {
            if (!nokiaLogoDmrShareRequestMade)
            {
                nokiaLogoDmrShareRequestMade = true;
                this.dmrPlaylist.SilentPlay(nokiaLogo);
                this.logoTimeoutTimer = new Timer(new System.Threading.TimerCallback(logoTimeout), this, (logoTimeoutMins * 60 * 1000), int.MaxValue);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, once, about a minute after the logo is shown.
        /// </summary>
        private void logoTimeout(object obj)
        {
            // Dispose of this local timer
            if (this.logoTimeoutTimer != null)
            {
                this.logoTimeoutTimer.Dispose();
                this.logoTimeoutTimer = null;
            }

            this.CancelShareNokiaLogo();
        }

        /// <summary>
        /// One-shot: the timer is stopped and dropped at its first tick. The logo is shared only if
        /// nothing started sharing during the wait, since a PLAYING or TRANSITIONING state may have
        /// arrived in the meantime.
        /// </summary>
        public void ShareNokiaLogoOnStopTimout(object sender, EventArgs e)
        {
            dmrShareNokiaLogoTimer.Stop();
            dmrShareNokiaLogoTimer = null;

            if (this.SharingStatus.State == DMRSharingStatus.ShareState.NotSharing)
            {
                this.ShareNokiaLogo();
            }
        }

        #region IDisposable Members

        /// <summary>
        /// disposing true also releases the timers and the sharing status; the teardown of the
        /// interface runs in both cases. When a renderer is connected, playback is stopped and the
        /// photo playlist reset before callbacks are unregistered, and the interface and bridge are
        /// shut down last.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                if (this.dmrStatusTextChangeTimer != null)
                {
                    this.dmrStatusTextChangeTimer.Dispose();
                }
                this.sharingStatus.Dispose();
                if (this.logoTimeoutTimer != null)
                {
                    this.logoTimeoutTimer.Dispose();
                    this.logoTimeoutTimer = null;
                }

                if (this.dmrShareNokiaLogoTimer != null)
                {
                    // Was set to be disposable, however need to reuse this on the app activate event. Just stop it and set to null.
                    this.dmrShareNokiaLogoTimer.Stop();
                    this.dmrShareNokiaLogoTimer = null;
                }
            }

            // release unmanaged resources.
            if (MediaComBridge.mediaShareInterface != null)
            {
                if (this.ConnectionState == DMRConnection.StateType.connected)
                {
                    try
                    {
                        this.Stop();
                        this.dmrPlaylist.Reset(MediaItemBase.MediaExtendedType.Photo);
                    }
                    catch (COMException ex)
                    {
                        DebugUtils.printExceptionToTrace("Unable to stop or reset playlist", ex);
                    }
                    catch (DMRConnectionException)
                    {
                    }
                }

                try
                {
                    MediaComBridge.mediaShareInterface.UnregisterSyncUpdate();
                    this.UnregisterForDeviceUpdateCallback();
                    this.UnregisterForPlaybackUpdateCallback();
                    MediaComBridge.mediaShareInterface.LocalServerStop();
                    MediaComBridge.mediaShareInterface.Uninitialize();
                    MediaComBridge.Uninitialize();
                }
                catch (COMException)
                {
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        /// <summary>
        /// The finalizer is suppressed after a full dispose, so the interface teardown does not run
        /// a second time.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
