/*
 * Tracks the connection to a single renderer selected through the media-sharing COM bridge, moving
 * between disconnected, connecting, connected and disconnecting states. Connect and Disconnect
 * hand the blocking bridge call to a new background thread. Each state change stores a DMREvent,
 * which listeners read through Event, and raises PropertyChanged named "DMRConnection". A lock
 * lets Disconnect cancel a connect still in flight: after its bridge call the connect thread
 * rechecks the state and, if it finds disconnected, clears the selection again.
 * CheckConnectionState and CheckForAlreadyConnectedDMR reconcile the local state with what the
 * bridge reports.
 */
using System;
using System.Windows.Controls.Primitives;
using System.Threading;
using System.Runtime.InteropServices;
using System.ComponentModel;
using DlnaApplication.Utils;

namespace DlnaApplication.Model
{
    /// <summary>
    /// Base for senders that expose the last event they built; subclasses assign dmrEvent.
    /// </summary>
    public abstract class DMREventSender
    {
        protected DMREvent dmrEvent;
        public DMREvent Event
        {
            get { return dmrEvent; }
        }
    }

    public class DMRConnection : DMREventSender, INotifyPropertyChanged
    {
        public enum ErrorType { none, connection_fail, not_found, removed }

        public enum StateType { disconnected, connected, connecting, disconnecting };

        Thread connectThread;
        DMRInformation dmrInfo;

        StateType state;
        /// <summary>
        /// Set at the start of Connect and Disconnect and by the failure paths; ResetError returns
        /// it to none.
        /// </summary>
        public ErrorType error;
        object stateLock = new object(); // the connect thread's check and transition against Disconnect

        public StateType State { get { return state; } }
        public DMRInformation DMRInfo 
        { 
            get 
            {
                return dmrInfo;
            }
            set
            {
                dmrInfo = value;
                NotifyPropertyChanged("DMRInfo");
            }
        }
        public ErrorType Error { get { return error; } }


        public event PropertyChangedEventHandler PropertyChanged;

        public void ResetError()
        {
            error = ErrorType.none;
        }

        /// <summary>
        /// The handler receives both DMRInfo changes and the "DMRConnection" state notices.
        /// </summary>
        public DMRConnection(PropertyChangedEventHandler connectHandler)
        {
            this.PropertyChanged += connectHandler;
        }

        /// <summary>
        /// Throws InvalidOperationException while connecting or disconnecting. From connected or
        /// disconnected it moves to connecting and returns at once, leaving the bridge call to the
        /// thread. DMRInfo is assigned, with its change notice, before the state check, so it holds
        /// the new device even when the call throws.
        /// </summary>
        public void Connect(DMRInformation dmrInfo)
        {
            error = ErrorType.none;
            this.DMRInfo = dmrInfo;

            if (state == StateType.connecting || state == StateType.disconnecting)
            {
                throw new InvalidOperationException("Cannot connect while in connecting or disconnecting state!");
            }

            TransitionState(StateType.connecting);

            connectThread = new Thread(() =>
            {
                try
                {
                    // Blocking bridge call; Disconnect may run meanwhile and move the state to
                    // disconnected.
                    SetSelectedDMR(dmrInfo.DeviceUDN);
                    lock (stateLock)
                    {
                        // Disconnect cancelled this attempt while the bridge call ran, so the
                        // selection just made is cleared and no connected state is announced.
                        if (state == StateType.disconnected)
                        {
                            SetSelectedDMR(null);
                            DMRInfo = null;
                        }
                        else
                        {
                            TransitionState(StateType.connected);
                        }
                    }
                }
                catch (COMException e)
                {
                    // Only COMException and FileNotFoundException are caught; each leaves the
                    // state disconnected with its own error value.
                    error = ErrorType.connection_fail;
                    TransitionState(StateType.disconnected);
                    DebugUtils.printExceptionToTrace("Error connecting to DMR", e);
                }
                catch (System.IO.FileNotFoundException e)
                {
                    error = ErrorType.not_found;
                    TransitionState(StateType.disconnected);
                    DebugUtils.printExceptionToTrace("Error connecting to DMR, File Not Found???", e);
                }
            });

            connectThread.Name = "UDNConnect";
            connectThread.Start();
        }

        /// <summary>
        /// With disconnectDMR false only the local state is reset and the bridge is left alone, as
        /// CheckConnectionState does when the bridge already reports no selection. disconnectError
        /// is stored first, so listeners see it along with the state change.
        /// </summary>
        public void Disconnect(bool disconnectDMR = true, ErrorType disconnectError = ErrorType.none)
        {
            error = disconnectError;

            lock (stateLock)
            {
                // A pending connect or disconnect is abandoned by moving straight to disconnected;
                // a running connect thread sees this under the same lock and clears its own
                // selection.
                if (state == StateType.connecting || state == StateType.disconnecting)
                {
                    TransitionState(StateType.disconnected);
                    return;
                }
            }
            if (disconnectDMR)
            {
                // Already disconnected, so there is nothing to undo on the bridge.
                if (state != StateType.connected)
                {
                    return;
                }

                TransitionState(StateType.disconnecting);

                connectThread = new Thread(() =>
                {
                    try
                    {
                        SetSelectedDMR(null);
                        // The state changes before DMRInfo is cleared, so the DMREvent built for
                        // this notice still carries the device being dropped.
                        TransitionState(StateType.disconnected);
                        DMRInfo = null;
                    }
                    catch (COMException e)
                    {
                        DebugUtils.printExceptionToTrace("Error disconnecting DMR", e);
                        // Leave the disconnecting state, with the failure shown, so that a later Connect can run
                        error = ErrorType.connection_fail;
                        TransitionState(StateType.disconnected);
                        DMRInfo = null;
                    }
                });

                connectThread.Name = "UDNDisconnect";
                connectThread.Start();
            }
            else
            {
                TransitionState(StateType.disconnected);
                DMRInfo = null;
            }
        }

        /// <summary>
        /// Both the UDN and the friendly name from the bridge must be non-empty to count as
        /// connected, and a COMException counts as not connected. If the local state says connected
        /// but the bridge disagrees, the state drops to disconnected without another bridge call.
        /// </summary>
        public bool CheckConnectionState()
        {
            bool connected = false;
            try
            {
                string connUDN;
                string connFriendlyName;
                MediaSharing.MediaComBridge.mediaShareInterface.GetSelectedDMR(out connUDN, out connFriendlyName);

                if (connUDN != null && connFriendlyName != null && connUDN.Length > 0 && connFriendlyName.Length > 0)
                {
                    connected = true;
                }
            }
            catch (COMException e)
            {
                DebugUtils.printExceptionToTrace("GetSelectedDMR", e);
            }

            if (State == StateType.connected && !connected)
            {
                Disconnect(false, ErrorType.none);

            }
            return connected;

        }

        /// <summary>
        /// Adopts a renderer the bridge already has selected: builds a DMRInformation marked
        /// connected, stores it, enters connected and returns true. With no selection or on
        /// COMException, current is null, the state is unchanged and the result is false.
        /// </summary>
        public bool CheckForAlreadyConnectedDMR(out DMRInformation current)
        {
            try
            {
                string connUDN;
                string connFriendlyName;
                MediaSharing.MediaComBridge.mediaShareInterface.GetSelectedDMR(out connUDN, out connFriendlyName);

                if (connUDN != null && connFriendlyName != null && connUDN.Length > 0 && connFriendlyName.Length > 0)
                {
                    current = new DMRInformation(connFriendlyName, connUDN);
                    current.Connection = current.connectedString;
                    current.ConnectionColor = current.connectedColor;

                    this.DMRInfo = current;
                    TransitionState(StateType.connected);

                    return true;
                }
            }
            catch(COMException e)
            {
                DebugUtils.printExceptionToTrace("Unable to connect to Selected DMR", e);
            }

            current = null;

            return false;
        }

        private void TransitionState(StateType value)
        {
            // Listeners are notified only on an actual change; setting the same state again is
            // silent.
            bool changed = (state != value);
            state = value;

            if (changed)
            {
                NotifyListenerOfConnectionState();
            }
        }

        private void NotifyListenerOfConnectionState()
        {
            // Captures dmrInfo at notice time, with this connection as the data. It is also called
            // from the worker threads, so handlers can run off the UI thread.
            dmrEvent = new DMREvent(dmrInfo, this);
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("DMRConnection"));
            }
        }

        static void SetSelectedDMR(string udn)
        {
            MediaSharing.MediaComBridge.mediaShareInterface.SetSelectedDMR(udn);
        }

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }

    public class DMRException : Exception
    {
        public DMRException()
        {
        }
        public DMRException(string reason)
            : base(reason)
        {
        }
    }

    public class DMRConnectionException : DMRException
    {
        public DMRConnectionException() :
            base("MISSING TEXT \"NOT CONNECTED\"")
        {
        }
    }

    public class DMREvent
    {
        /// <summary>
        /// Property names for change notices; connectionProperty matches the name
        /// NotifyListenerOfConnectionState raises.
        /// </summary>
        public const string connectionProperty = "DMRConnection";
        public const string stateProperty = "DMRState";
        public const string playlistIndexProperty = "DMRPlaylistIndex";
        public const string mediaErrorProperty = "DMRMediaError";
        public const string syncProperty = "SyncState";
        public const string muteProperty = "DMRMute";
        public const string volumeProperty = "DMRVolume";

        DMRInformation dmrInfo;
        object data;

        public DMREvent(DMRInformation dmrInfo, object data)
        {
            this.dmrInfo = dmrInfo;
            this.data = data;
        }

        public DMRInformation Info
        {
            get { return dmrInfo; }
        }

        public object Data
        {
            get { return data; }
        }
    }
}
