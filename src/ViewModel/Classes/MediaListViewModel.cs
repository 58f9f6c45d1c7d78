/*
 * Shared base class for media list pages that "quick share" a tapped item to a renderer through
 * mydmr. When QuickShare finds a connection, it records the item and the active library and runs
 * DMRStartQuickShareRequest on a background worker. That worker resets the playlist for the item's
 * media type, starts playback and then raises "Sharing" on the UI thread. With no connection,
 * QuickShare stores the item as pending and opens the settings page, and ViewOnNavigatedTo replays
 * the share on a Back navigation once connected. DMREventHandler clears or sets item highlights on
 * renderer state events. A disconnect after a started share turns that share back into a pending
 * one.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using DlnaApplication.L10n;
using DlnaApplication.Model;
using DlnaApplication.Utils;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Media;
using MediaSharing;
using System.Windows.Navigation;

namespace DlnaApplication.ViewModel.Classes
{
    public abstract class MediaListViewModel : PageViewModel
    {
        protected BackgroundWorker dmrWorker;
        protected MediaItemBase quickShareItem;

        /// <summary>
        /// Set when a share is started while connected. A later disconnect converts it into
        /// QSInitiated.
        /// </summary>
        protected bool QSAttempted;
        /// <summary>
        /// Marks a share waiting to be replayed when the user navigates back and the renderer is
        /// connected.
        /// </summary>
        protected bool QSInitiated;

        /// <summary>
        /// When true, the worker passes the whole library and the media ID to the player. When
        /// false, it passes only the single item.
        /// </summary>
        private bool autoAdvanceAfterQS;

        public bool AutoAdvanceAfterQS
        {
            get { return autoAdvanceAfterQS; }
            set { autoAdvanceAfterQS = value; }
        }

        protected abstract MediaLibraryBase ActiveMediaLibrary();
        protected abstract MediaLibraryBase MediaLibrary(MediaLibraryBase.LibType type);
        protected abstract MediaLibraryBase.LibType ActiveMediaLibraryType();
        protected abstract void DeHighlightCurrentSharedItem();
        protected abstract MediaItemBase GetLastSharedItem(MediaItemBase lastSharedItem);

        public MediaListViewModel(Page parent)
            : base(parent)
        {
            dmrWorker = new BackgroundWorker();
            dmrWorker.WorkerReportsProgress = false;
            dmrWorker.WorkerSupportsCancellation = false;
            dmrWorker.DoWork += this.DMRStartQuickShareRequest;
            dmrWorker.RunWorkerCompleted += this.DMRComplete;
        }

        /// <summary>
        /// After this call, dmrWorker is null, so QuickShare must not be called again.
        /// </summary>
        public override void CleanReferences()
        {
            quickShareItem = null;
            dmrWorker = null;
            base.CleanReferences();
        }

        public void QuickShare(MediaItemBase clicked)
        {
            try
            {
                // A MediaId of 0 is treated as "no item", and nothing happens.
                if (clicked != null && clicked.MediaId != 0)
                {
                    // The sharing flag is set through the dispatcher queue, so it is applied after
                    // this method returns when QuickShare runs on the UI thread.
                    Deployment.Current.Dispatcher.BeginInvoke(() => { AppUtils.SetAllowSharing(true); });


                    bool connected = mydmr.CheckConnectionState();

                    // A tap while an earlier share is still running on the worker is ignored.
                    if (!dmrWorker.IsBusy)
                    {
                        if (connected == true)
                        {
                            DeHighlightCurrentSharedItem();

                            QSAttempted = true;
                            quickShareItem = clicked;

                            // The worker reads this library when AutoAdvanceAfterQS is set, and
                            // GetLastSharedItem relies on it later, so it must be stored before
                            // the worker starts.
                            mydmr.SharingStatus.LastNowPlayingLibrary = this.ActiveMediaLibrary();
                            dmrWorker.RunWorkerAsync();
                        }
                    }
                    // This check sits outside the busy test, so an unconnected tap always leads to
                    // the settings page.
                    if (connected == false)
                    {
                        // This flag is static, so it is shared by every page view model.
                        PageViewModel.sharingInitiatedWithNoConnection = true;
                        quickShareItem = clicked;
                        QSInitiated = true;
                        ParentPage.NavigationService.Navigate(AppUtils.SettingsUri);
                    }

                }
            }
            catch (DMRException) { }
            catch (COMException) { }
        }

        public override void ViewOnNavigatedTo(IDictionary<string, string> args, NavigationEventArgs e)
        {
            base.ViewOnNavigatedTo(args, e);
            // The pending share is replayed only on a Back navigation, such as returning from the
            // settings page. The flag is cleared afterwards, so the replay happens at most once.
            if (QSInitiated == true && mydmr.ConnectionState == DMRConnection.StateType.connected &&
                e.NavigationMode == System.Windows.Navigation.NavigationMode.Back &&
                quickShareItem != null)
            {
                QuickShare(quickShareItem);
                QSInitiated = false;
            }
        }

        /// <summary>
        /// Runs on the worker thread and reads quickShareItem, which QuickShare set before starting
        /// the worker.
        /// </summary>
        private void DMRStartQuickShareRequest(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (quickShareItem != null)
                {

                    // Set the Now Playing play queue
                    if (quickShareItem.MediaType == MediaItemBase.MediaExtendedType.Photo)
                    {
                        // Media types other than photo, video and music leave the playlist as it
                        // is before Play.
                        mydmr.Playlist.Reset(MediaItemBase.MediaExtendedType.Photo);
                    }
                    else if (quickShareItem.MediaType == MediaItemBase.MediaExtendedType.Video)
                    {
                        mydmr.Playlist.Reset(MediaItemBase.MediaExtendedType.Video);
                    }
                    else if (quickShareItem.MediaType == MediaItemBase.MediaExtendedType.Music)
                    {
                        mydmr.Playlist.Reset(MediaItemBase.MediaExtendedType.Music);
                    }

                    // Just play the media item in auto advance mode (this is the Pictures Quick Share case).  
                    // In all other cases pass the media item and associated media type and library list to DMR Player 
                    mydmr.Playlist.ToggleAutoAdvance(false);
                    if (AutoAdvanceAfterQS)
                    {
                        // The cast relies on MediaExtendedType and MediaSharing.MediaType having
                        // the same numeric values.
                        mydmr.Playlist.Play((MediaSharing.MediaType)quickShareItem.MediaType, mydmr.SharingStatus.LastNowPlayingLibrary,
                                            quickShareItem.MediaId);
                    }
                    else
                    {
                        mydmr.Playlist.Play(quickShareItem);
                    }

                    // "Sharing" is raised through the dispatcher because this code runs on the
                    // worker thread.
                    Deployment.Current.Dispatcher.BeginInvoke(
                        () => { SendSharingUpdate(); });
                }
            }
            catch (COMException) { }
            catch (DMRConnectionException) { }
        }

        private void DMRComplete(object sender, RunWorkerCompletedEventArgs e)
        {

        }

        private void SendSharingUpdate()
        {
            SendPropertyChangedEvent("Sharing");
        }

        protected override void DMREventHandler(DMREvent dmrEvent, PropertyChangedEventArgs args)
        {
            if (!HandleZuneConnect(dmrEvent, args))
            {
                if (args.PropertyName == "DMRState")
                {

                    // The event data is unboxed as uint, so any other type throws here.
                    uint stateEnum = (uint)dmrEvent.Data;

                    if (stateEnum == (uint)RenderState.TRANSITIONING) // Buffering
                    {
                        // While the renderer buffers a new item, the previous highlight is
                        // removed.
                        DeHighlightCurrentSharedItem();
                    }
                    else if (stateEnum == (uint)RenderState.NEXT_TRACK) // Auto advance
                    {

                        // The item last requested from the player is looked up in the current
                        // library, so its border can be shown.
                        MediaItemBase lastSharedItem = this.GetLastSharedItem(mydmr.SharingStatus.LastRequestedItem);
                        if (lastSharedItem != null)
                        {
                            lastSharedItem.IsBorderVisible = true;
                        }

                        // When sharing has been turned off, the status is set to NotSharing as the
                        // player moves on.
                        if (!AppUtils.GetAllowSharing())
                        {
                            mydmr.SharingStatus.State = DMRSharingStatus.ShareState.NotSharing;
                        }
                    }
                    else if (stateEnum == (uint)RenderState.STOPPED)
                    {
                        DeHighlightCurrentSharedItem();
                    }
                }
                else if (args.PropertyName == "DMRMediaError")
                {
                    uint sharingError = (uint) dmrEvent.Data;
                }
                else if (args.PropertyName == "DMRConnection")
                {
                    DMRConnection dmrConnection = (DMRConnection)dmrEvent.Data;
                    if (dmrConnection.State == DMRConnection.StateType.disconnected)
                    {
                        // Disconnected from player so dehighlight the current shared item (if any)
                        DeHighlightCurrentSharedItem();

                        // The dialog is shown only when sharing was active and a fresh connection
                        // check also reports no connection.
                        if (mydmr.SharingStatus.State == DMRSharingStatus.ShareState.Sharing &&
                            DMR.Instance().CheckConnectionState() == false)
                        {
                            
                            MainPage.Show(AppResources.NwwpDLNAConnectionFailedText,
                                AppResources.NwwpDLNAConnectToAnotherDeviceText,
                                AppResources.NwwpDLNAOkButtonText,
                                AppResources.NwwpDLNASetupButtonText,
                                115,
                                475,
                                23);
                        }

                        // A share started before the disconnect becomes pending, so
                        // ViewOnNavigatedTo can replay it.
                        if (QSAttempted)
                        {
                            QSInitiated = true;
                            QSAttempted = false;
                        }
                    }
                }
            }
        }
    }
}
