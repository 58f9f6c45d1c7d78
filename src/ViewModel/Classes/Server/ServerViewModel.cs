/*
 * View model for the server page, listing Wi-Fi networks where local media sharing can be allowed.
 * The list comes from DMR. The current network (matched by BSSID) is moved to the top, or added
 * there as a new, unallowed entry, and the resulting collection is bound to the page's list. Each
 * toggle runs one of two background workers: startRequest allows the network and starts the local
 * server if it is the current network, and stopRequest stops the server and removes the network. A
 * worker starts only when neither is busy. The selected item is kept in currentSelected for both
 * the request and its completion handler. The completion handlers save the list back to DMR,
 * reload it and clear Waiting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using DlnaApplication.L10n;
using DlnaApplication.Model;
using Microsoft.Phone.Controls;
using MediaSharing;
using DlnaApplication.Utils;
using DlnaApplication.View.Pages.Server;

namespace DlnaApplication.ViewModel.Classes.Server
{
    public class ServerViewModel : PageViewModel
    {
        /// <summary>
        /// Starts as true, so the page shows the busy state until onLoaded finishes.
        /// </summary>
        private bool waiting = true;
        private string ssid;
        private string bssid;
        private bool IsStarted;
        /// <summary>
        /// This is the collection bound to the list. After reloadcollection it is the same instance
        /// as servers whenever DMR returns a list.
        /// </summary>
        private ObservableCollection<ServerItem> collection = new ObservableCollection<ServerItem>();
        private ObservableCollection<ServerItem> servers = new ObservableCollection<ServerItem>();
        private ServerItem currentSelected;
        private bool wifiEnable;
        /// <summary>
        /// Set by startRequest on the worker thread, then read and reset by startComplete.
        /// </summary>
        public Boolean Error = false;
        private BackgroundWorker startingWorker;
        private BackgroundWorker stoppingWorker;

        #region Properties

        private ServerPage serverPage
        {
            get
            {
                // The parent page must be a ServerPage, otherwise this cast throws.
                return (ServerPage)ParentPage;
            }
        }

        public bool Waiting
        {
            get
            {
                return this.waiting;
            }
            set
            {
                this.waiting = value;
                // The notification is queued to the dispatcher, so the setter can be used from
                // worker threads.
                Deployment.Current.Dispatcher.BeginInvoke(() => { SendPropertyChangedEvent("Waiting"); });
            }
        }

        public int WifiCount
        { 
            get
            {
                if (collection != null)
                {
                    return collection.Count;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                // The assigned value is ignored. Any assignment only makes bindings read Count
                // again.
                Deployment.Current.Dispatcher.BeginInvoke(() => { SendPropertyChangedEvent("WifiCount"); });
            }
        }

        public bool ShowError
        {
            get
            {
                return true;
            }
            set
            {
                // The assigned value is ignored. Any assignment raises "ShowError", which the page
                // reacts to.
                Deployment.Current.Dispatcher.BeginInvoke(() => { SendPropertyChangedEvent("ShowError"); });
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initizalise the View Model with the Model.
        /// </summary>
        public ServerViewModel(System.Windows.Controls.Page parent)
            : base(parent)
        {
            wifiEnable = AppUtils.IsWiFiEnabled;

            waiting = true;
            mydmr = DMR.Instance();
            // GetServerList must return null or an ObservableCollection<ServerItem>, otherwise the
            // cast throws.
            servers = (ObservableCollection<ServerItem>)mydmr.GetServerList();
            ssid = mydmr.CurrentSSID;
            bssid = mydmr.CurrentBSSID;
            startingWorker = new BackgroundWorker();
            startingWorker.WorkerReportsProgress = false;
            startingWorker.WorkerSupportsCancellation = false;
            startingWorker.DoWork += new DoWorkEventHandler(this.startRequest);
            startingWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.startComplete);
            stoppingWorker = new BackgroundWorker();
            stoppingWorker.WorkerReportsProgress = false;
            stoppingWorker.WorkerSupportsCancellation = false;
            stoppingWorker.DoWork += new DoWorkEventHandler(this.stopRequest);
            stoppingWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.stopComplete);
        }
        #endregion

        #region View event handling methods

        public void NavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            ViewOnNavigatedFrom(e);
            // This local variable hides the field. The loop removes disallowed entries from DMR's
            // list, and the i-- step rechecks the entry that shifts into the freed index. For
            // example, [A allowed, B, C] removes B, then C.
            ObservableCollection<ServerItem> servers = (ObservableCollection<ServerItem>)mydmr.GetServerList();
            for (int i = 0; servers != null && i < servers.Count; i++)
            {
                if (!servers[i].Allowed)
                {
                    servers.RemoveAt(i);
                    i--;
                }
            }
        }

        public void onLoaded()
        {
            Waiting = true;
            try
            {
                // If this call fails, IsStarted keeps its earlier value.
                MediaComBridge.mediaShareInterface.LocalServerGetStatus(out IsStarted);
            }
            catch (COMException)
            {

            }
            reloadcollection();
            Waiting = false;
            // ItemsSource is set again because reloadcollection can replace the collection
            // instance.
            serverPage.NetworkListBox.ItemsSource = collection;
            WifiCount = 1;
        }

        private void reloadcollection()
        {
            servers = (ObservableCollection<ServerItem>)mydmr.GetServerList();
            bool exists = false;
            if (servers != null)
            {
                for (int i = 0; i < servers.Count; i++)
                {
                    // The current network is moved to index 0, so it appears first in the list.
                    if (servers[i].Bssid == bssid)
                    {
                        exists = true;
                        ServerItem item = servers[i];
                        servers.RemoveAt(i);
                        servers.Insert(0, item);
                        break;
                    }
                }
            }
            // The current network is not stored yet, so it is added at the top as not allowed. Its
            // id is the previous count, so with 3 stored entries it gets id 3.
            if (wifiEnable == true && bssid != null && exists == false)
            {
                if (servers == null)
                {
                    servers = new ObservableCollection<ServerItem>();
                }
                int id = servers != null ? servers.Count : 0;
                servers.Insert(0, new ServerItem(ssid, bssid, id, false));
            }
            try
            {
                if (servers != null)
                {
                    collection = servers;
                }
            }
            catch (COMException)
            {

            }
        }

        public void deleteFromList(ServerItem item)
        {
            // The list, with the switch already turned off, is saved before the request runs. The
            // request is dropped if either worker is busy.
            mydmr.SetServerList(collection);
            servers = (ObservableCollection<ServerItem>)mydmr.GetServerList();
            if(!stoppingWorker.IsBusy && !startingWorker.IsBusy)
            {
                currentSelected = item;
                Waiting = true;
                stoppingWorker.RunWorkerAsync();
            }
        }

        public void AddToList(ServerItem item)
        {
            try
            {
                MediaComBridge.mediaShareInterface.LocalServerGetStatus(out IsStarted);
            }
            catch (COMException)
            {

            }
            if (!startingWorker.IsBusy && !stoppingWorker.IsBusy)
            {
                currentSelected = item;
                Waiting = true;
                startingWorker.RunWorkerAsync();
            }
        }

        private void startRequest(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Runs on the worker thread. The server is started only when Wi-Fi was enabled at
                // construction and the selected BSSID is the current one.
                MediaComBridge.mediaShareInterface.LocalServerAddAllowedNetwork(currentSelected.Ssid,
                    currentSelected.Bssid);
                if (wifiEnable == true && bssid == currentSelected.Bssid)
                {
                    MediaComBridge.mediaShareInterface.LocalServerStart();
                }
            }
            catch (COMException)
            {
                ShowError = true;
                Error = true;
            }
        }

        private void startComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            if (Error == true)
            {
                // On failure, Allowed is flipped back. The item is removed and reinserted at the
                // same index, so the list raises remove and add notifications for that row.
                int i = servers.IndexOf(currentSelected);
                servers.Remove(currentSelected);
                currentSelected.Allowed = !currentSelected.Allowed;
                servers.Insert(i, currentSelected);
                Error = false;
            }
            currentSelected = null;
            mydmr.SetServerList(collection);
            reloadcollection();
            Waiting = false;
        }

        private void stopRequest(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The server is stopped only when the selected network's SSID equals the current
                // SSID. The network is removed by its NetworkID either way.
                if (ssid == currentSelected.Ssid)
                {
                    MediaComBridge.mediaShareInterface.LocalServerStop();
                }
                MediaComBridge.mediaShareInterface.LocalServerRemoveAllowedNetwork((uint)currentSelected.NetworkID);
            }
            catch (COMException)
            {
            }
            catch (ArgumentException)
            {
            }
        }

        private void stopComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // Errors caught in stopRequest do not change the list, so the saved state stays as the
            // user toggled it.
            currentSelected = null;
            mydmr.SetServerList(collection);
            reloadcollection();
            Waiting = false;
        }

        #endregion
    }
}
