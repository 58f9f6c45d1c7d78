/*
 * Loads the personal and all-videos libraries for a video pivot page and follows the media
 * renderer's sharing state. A BackgroundWorker runs when the view loads or when the page is
 * reached by Back. On its first run it loads the personal library; later runs only read the
 * renderer state, unless new media was reported. The completion handler ends the waiting state and
 * starts a 50 ms timer whose tick loads the all-videos library, so the two libraries load one
 * after the other. Until the first completion, the library properties return null and the counts
 * return 1. CleanReferences drops every reference and marks the object so that a late completion
 * does nothing.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using DlnaApplication.Model;

using DlnaApplication.Utils;
using MediaSharing;
using System.Collections.Generic;
using System.Windows.Navigation;

namespace DlnaApplication.ViewModel.Classes
{
    public class VideoViewModel : MediaListViewModel, IDisposable
    {

        //Videos - All videos
        private VideoLibraryFast allVideos;

        //Videos - Per user
        private VideoLibraryFast personalVideos;

        private VideoItem nowPlaying;

        private BackgroundWorker videoLoader;

        /// <summary>
        /// A one-shot timer: its tick stops it before loading, so each Start gives one load of the
        /// all-videos library.
        /// </summary>
        private DispatcherTimer LoadPivots;

        /// <summary>
        /// loaded says the personal library has been loaded for this visit. forceReload is passed
        /// to LoadMediaIds and also makes the completion handler restart the all-videos load.
        /// waiting backs Waiting.
        /// </summary>
        private bool loaded, forceReload, waiting;
        private int tickcount;
        private NavigationEventArgs naviArgs;
        /// <summary>
        /// True until the first worker completion and never set back, so it gates the library and
        /// count properties only for the first load.
        /// </summary>
        private bool waitVideos = true;
        /// <summary>
        /// Set by CleanReferences so that VideoLoaderFinish does not touch the nulled fields.
        /// </summary>
        private bool cleaned;

        public VideoViewModel(Page parent) : base(parent)
        {
            videoLoader = new BackgroundWorker();
            videoLoader.WorkerReportsProgress = false;
            videoLoader.WorkerSupportsCancellation = false;
            videoLoader.DoWork += new DoWorkEventHandler(VideoLoaderStartRequest);
            videoLoader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(VideoLoaderFinish);

            LoadPivots = new DispatcherTimer();
            LoadPivots.Interval = new TimeSpan(0, 0, 0, 0, 50);
            LoadPivots.Tick += LoadPivots_Tick;
        }

        public override void CleanReferences()
        {
            allVideos = null;
            personalVideos = null;
            videoLoader = null;
            LoadPivots = null;
            nowPlaying = null;
            naviArgs = null;
            base.CleanReferences();
            cleaned = true;
        }

        public VideoLibraryFast AllVideos
        {
            get
            {
                if (waitVideos)
                    return null; 
                return allVideos;
            }
        }

        public VideoLibraryFast PersonalVideos
        {
            get
            {
                if (waitVideos)
                    return null;
                return personalVideos;
            }
        }

        public bool Waiting
        {
            get
            {
                return waiting;
            }
            set
            {
                waiting = value;
                // The notification is queued on the dispatcher, so it is raised on the UI thread
                // whatever thread sets the value.
                if (HasPropertyChanged())
                    Deployment.Current.Dispatcher.BeginInvoke(() => { SendPropertyChangedEvent("Waiting"); });
            }

        }

        /// <summary>
        /// Unlike AllCount, this ignores waitVideos and gives the real count, or 0 before the
        /// library exists.
        /// </summary>
        public int AllCountDoubleTap
        {
            get
            {
                if (allVideos == null) return 0;
                return allVideos.Count;
            }

        }

        public int AllCount
        {
            get
            {
                // Reports 1 while the first load is pending, and 0 only once loading finished with
                // no library.
                if (waitVideos)
                    return 1;
                if (allVideos == null) return 0;
                return allVideos.Count;
            }

        }
        public int PersonalCount
        {
            get
            {
                if (waitVideos)
                    return 1;
                if (personalVideos == null) return 0;
                return personalVideos.Count;
            }

        }
        public int PersonalCountDoubleTap
        {
            get
            {
                if (personalVideos == null) return 0;
                return personalVideos.Count;
            }

        }

        /// <summary>
        /// On a New navigation only the waiting flag is set, and loading starts from ViewLoaded. On
        /// Back the worker is started here directly.
        /// </summary>
        public override void ViewOnNavigatedTo(IDictionary<string, string> args, NavigationEventArgs e)
        {
            base.ViewOnNavigatedTo(args, e);
            // Kept for the worker, which checks NavigationMode to decide on a quick share.
            naviArgs = e;
            if (e.NavigationMode == NavigationMode.New)
            {
                Waiting = true;
            }
            else if (e.NavigationMode == NavigationMode.Back)
            {
                Waiting = true;
                videoLoader.RunWorkerAsync();
            }
        }

        public override void ViewOnNavigatedFrom(NavigationEventArgs e)
        {
            if (allVideos != null)
                allVideos.StopLoading();
            // Clearing loaded makes the next visit reload the personal library.
            if (e.NavigationMode == NavigationMode.Back)
            {
                loaded = false;
            }
            base.ViewOnNavigatedFrom(e);
        }

        // Load data for the ViewModel Items
        public override void ViewLoaded()
        {
            if (!videoLoader.IsBusy)
                videoLoader.RunWorkerAsync();
        }

        /// <summary>
        /// Pivot 0 is personal videos and pivot 1 is all videos; any other index returns null.
        /// </summary>
        private VideoLibraryFast LibraryByPivot(int pivotIndex)
        {
            VideoLibraryFast library = null;
            if (pivotIndex == 0)
                library = personalVideos;
            else if (pivotIndex == 1)
                library = allVideos;
            return library;
        }

        public void LaunchVideoShare(VideoItem clicked, int pivotIndex)
        {
            VideoLibraryFast library = LibraryByPivot(pivotIndex);
            library.CurrentMedia = clicked.MediaId;
            // If the clicked video is the one being shared now, now playing opens instead of
            // sharing it again.
            if (mydmr.SharingStatus.LastSuccessfullyShared != null
                                && mydmr.SharingStatus.Sharing == true
                                && (mydmr.SharingStatus.LastSuccessfullyShared.MediaId == clicked.MediaId))
                LaunchNowPlaying();

            else
            {
                // Moves the highlight from the previously launched item to the clicked one.
                if (nowPlaying != null)
                    nowPlaying.IsBorderVisible = false;
                nowPlaying = clicked;
                AppUtils.SetVideoItemData(clicked);
                TransitionToPlaylistOrShowNotConnected(library, false);
            }
        }

        public override void LaunchNowPlaying()
        {
                base.LaunchNowPlaying();
        }

        protected override MediaLibraryBase ActiveMediaLibrary()
        {
            // ParentPage must be a Videos page; the selected pivot picks the library.
            return LibraryByPivot(((Videos)ParentPage).VideoPivot.SelectedIndex);
        }

        protected override MediaLibraryBase MediaLibrary(MediaLibraryBase.LibType type)
        {
            switch (type)
            {
                case MediaLibraryBase.LibType.AllVideos:
                    return allVideos;
                case MediaLibraryBase.LibType.PersonalVideos:
                    return personalVideos;
                default:
                    return null;
            }
        }

        protected override MediaLibraryBase.LibType ActiveMediaLibraryType()
        {
            return LibraryByPivot(((Videos)ParentPage).VideoPivot.SelectedIndex).LibraryType;
        }

        protected override void DeHighlightCurrentSharedItem()
        {
            MediaItemBase sharedItem = GetLastSharedItem(mydmr.SharingStatus.LastSuccessfullyShared);
            if (sharedItem != null)
                sharedItem.IsBorderVisible = false;
        }

        protected override MediaItemBase GetLastSharedItem(MediaItemBase lastSharedItem)
        {
            return mydmr.SharingStatus.LastSuccessfullyShared;
        }

        // Load data for the ViewModel Items
        private void VideoLoaderStartRequest(object sender, DoWorkEventArgs ie)
        {

            if (Thread.CurrentThread.Name == null) // a pool thread keeps the name of an earlier run, and a name is set once
            {
                Thread.CurrentThread.Name = "Load Videos";
            }

            if (!loaded)
            {
                Thread.Sleep(100);
            }
            // Reads the latest navigation arguments, as stored by ViewOnNavigatedTo.
            NavigationEventArgs args = naviArgs;
            // Returning by Back with a quick share pending and the renderer connected re-shares
            // the last launched video and skips loading. The completion handler still runs
            // afterwards.
            if (QSInitiated == true && mydmr.ConnectionState == DMRConnection.StateType.connected
                                && args.NavigationMode == NavigationMode.Back
                                && nowPlaying != null)
            {
                QuickShare(nowPlaying);
                QSInitiated = false;
                return;
            }

            // Once loaded, a report of added media forces a full reload on this run and a restart
            // of the all-videos load on completion.
            if (loaded && VideoLibraryFast.CheckMediaAdded())
            {
                loaded = false;
                forceReload = true;
            }

            if (!loaded)
            {
                personalVideos = VideoLibraryFast.GetInstance(VideoType.Personal);
                personalVideos.LoadMediaIds(forceReload);

                GetDMRState();
                loaded = true;
                // This runs on the worker thread, so the call is queued on the dispatcher.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                   AppUtils.SetOpenNowPlaying(false);
                });
                return;
            }

            // Already loaded with no new media: only the renderer state is read.
            GetDMRState();
        }

        private void VideoLoaderFinish(object sender, RunWorkerCompletedEventArgs e)
        {
            if (cleaned)
                return;
            Waiting = false;
            waitVideos = false;
            // Starts the timer on the first completion, or after a forced reload. The tick then
            // loads the all-videos library on the UI thread.
            if (allVideos == null || forceReload)
            {
                LoadPivots.Start();
                forceReload = false;
            }
            // The personal library properties are announced only when there are listeners and this
            // runs on the dispatcher thread.
            if (HasPropertyChanged() && IsDispatcherThread())
            {
                personalVideos.Clear();
                SendPropertyChangedEvent("PersonalVideos");
                SendPropertyChangedEvent("PersonalCount");
                SendPropertyChangedEvent("PersonalCountDoubleTap");
            }

        }

        private void LoadPivots_Tick(object sender, EventArgs e)
        {
            // Stopping first keeps this to one load per Start.
            LoadPivots.Stop();
            allVideos = VideoLibraryFast.GetInstance(VideoType.All);
            allVideos.LoadMediaIds();
            if (HasPropertyChanged() && IsDispatcherThread())
            {
                allVideos.Clear();
                SendPropertyChangedEvent("AllVideos");
                SendPropertyChangedEvent("AllCount");
                SendPropertyChangedEvent("AllCountDoubleTap");

            }
        }

        /// <summary>
        /// Reads the renderer and sharing state, returning early when not connected or when a
        /// pending share is not for a video. Exceptions of the listed types are written to the
        /// trace and swallowed, so the loader run still completes.
        /// </summary>
        private void GetDMRState()
        {
            try
            {
                uint st = DMR.State;

                if (mydmr.ConnectionState != DMRConnection.StateType.connected)
                {
                    return;
                }
                if (mydmr.SharingStatus.State == DMRSharingStatus.ShareState.SharingPending)
                {
                    if (mydmr.SharingStatus.LastRequestedItem == null
                        || mydmr.SharingStatus.LastRequestedItem.MediaType != MediaItemBase.MediaExtendedType.Video)
                        return;
                }
                else if (mydmr.SharingStatus.State == DMRSharingStatus.ShareState.Sharing)
                {
                    if (mydmr.SharingStatus.LastSuccessfullyShared != null &&
                        mydmr.SharingStatus.LastSuccessfullyShared.MediaType == MediaItemBase.MediaExtendedType.Video)
                    {
                        long mediaid = mydmr.SharingStatus.LastSuccessfullyShared.MediaId;
                    }
                }

            }
            catch (DMRConnectionException de)
            {
                DebugUtils.printExceptionToTrace("VVM: GetDMRState() DMRConnectionException=", de);
            }
            catch (NullReferenceException n)
            {
                DebugUtils.printExceptionToTrace("VVM: GetDMRState() NullReferenceException=", n);
            }
            catch (ArgumentNullException a)
            {
                DebugUtils.printExceptionToTrace("VVM: GetDMRState() ArgumentNullException=", a);
            }
            catch (ArgumentOutOfRangeException ao)
            {
                DebugUtils.printExceptionToTrace("VVM: GetDMRState() ArgumentOutOfRangeException=", ao);
            }
            catch (InvalidOperationException invEx)
            {
                DebugUtils.printExceptionToTrace("VVM: GetDMRState() InvalidOperationException=", invEx);
            }
            catch (COMException cEx)
            {
                DebugUtils.printExceptionToTrace("VVM: GetDMRState() COMException=", cEx);
            }
        }
        protected virtual void Dispose(bool disposing)
        {

        }


        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
    }
}
