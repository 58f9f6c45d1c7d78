/*
 * Drives remote playback of a video from the sharing page. Each renderer command (play,
 * play/pause, stop, seek, position update) runs one at a time on a BackgroundWorker. The shared
 * operation field chooses the command and DMRComplete finishes it on the starting thread. Two
 * DispatcherTimers track position: seekPoller adds one second of elapsed time per tick and, when
 * pollPosition is set, starts an Update to read the renderer's real playtime. seekSyncTimer raises
 * pollPosition after 5 seconds and then every 20. Renderer events come in through DMREventHandler
 * and become play states that start or stop both timers, and property notifications are posted to
 * the UI dispatcher so setters can run on the worker thread.
 */
namespace DlnaApplication.ViewModel
{
    using DlnaApplication.L10n;
    using DlnaApplication.Model;
    using DlnaApplication.Utils;
    using DlnaApplication.View.Controls;
    using DlnaApplication.ViewModel.Classes;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Navigation;
    using System.Windows.Threading;

    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Only temporary until dmr class is refactored.")]
    public class VideoSharingViewModel : PageViewModel
    {
        /// <summary>
        /// Item being shared; starts as the emptyVideo placeholder and is replaced on first
        /// navigation or when a play command runs.
        /// </summary>
        private VideoItem vidNowplaying;

        /// <summary>
        /// Video length in the same millisecond units as timeElapsed; ElapsedTime is clamped to it.
        /// </summary>
        private int length;

        private VideoSharingScreen view;

        /// <summary>
        /// Placeholder item, used when the renderer's playlist turns out to hold a different item
        /// from the one this page expects.
        /// </summary>
        private VideoItem emptyVideo;
        /// <summary>
        /// Mirrors the persisted allow-sharing setting; it is read again on every first-visit
        /// setup.
        /// </summary>
        private bool allowSharing = AppUtils.GetAllowSharing();
        /// <summary>
        /// False while a worker command runs, so bound controls are disabled until the renderer
        /// call returns.
        /// </summary>
        private bool sharingenabled = true;

        /// <summary>
        /// Set after the first-visit setup in ViewOnNavigatedTo; cleared by the back key and by a
        /// renderer disconnect, so that setup runs again.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// Ensures ViewLoaded starts playback only once per view-model instance.
        /// </summary>
        private bool started;
        /// <summary>
        /// Elapsed playback time in milliseconds, advanced locally each second and corrected from
        /// the renderer by Update commands.
        /// </summary>
        private int timeElapsed;
        /// <summary>
        /// Only one command runs at a time. Callers check IsBusy and drop the request when it is
        /// busy, except PressSeek, which asks for a position poll, and disabling sharing, which is
        /// deferred through allowSharingPending.
        /// </summary>
        private BackgroundWorker dmrWorker;
        /// <summary>
        /// True when the page was opened to show what is already playing; then no new playback is
        /// started and the last shared item is displayed.
        /// </summary>
        private bool openNowPlaying;
        /// <summary>
        /// Set when sharing is turned off while a command is running; DMRComplete then re-applies
        /// AllowSharing so the stop is carried out.
        /// </summary>
        private bool allowSharingPending;
        #region operation_stuff
        private enum DMROperations
        {
            Idle,
            Play,
            Stop,
            PlayPause,
            Seek,
            Update
        }
        /// <summary>
        /// Runs every 5 seconds at first, then every 20; each tick only raises pollPosition.
        /// </summary>
        private DispatcherTimer seekSyncTimer;
        /// <summary>
        /// One-second tick that advances the elapsed time locally and launches a position Update
        /// when pollPosition is set.
        /// </summary>
        private DispatcherTimer seekPoller;
        /// <summary>
        /// Request flag for an Update; it is consumed by the next seekPoller tick that finds the
        /// worker idle.
        /// </summary>
        private bool pollPosition;
        /// <summary>
        /// Written just before RunWorkerAsync and only while the worker is idle, so DMRStartRequest
        /// and DMRComplete both see the command that was started.
        /// </summary>
        private VideoSharingViewModel.DMROperations operation;
        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoSharingViewModel"/> class.
        /// </summary>
        /// <param name="p">The page.</param>
        public VideoSharingViewModel(System.Windows.Controls.Page p)
            : base(p, null)
        {
            // The flag is read and then cleared in the stored settings, so only this page instance
            // treats the visit as a now-playing view.
            this.openNowPlaying = AppUtils.GetOpenNowPlaying();
            AppUtils.SetOpenNowPlaying(false);

            //Coming from Videos list - reset the playlist
            // DLNA Logo Certification - DMC - Test case C-HTTPGET-BI-9
            try
            {
                // Clears the video playlist and turns off auto-advance so only the selected video
                // plays; renderer failures of the listed kinds are only traced.
                mydmr.Playlist.Reset(MediaItemBase.MediaExtendedType.Video);

                mydmr.Playlist.ToggleAutoAdvance(false);
            }
            catch (DMRException ex)
            {
                DebugUtils.printExceptionToTrace("VSVM: DMRException", ex);
            }
            catch (COMException ex)
            {
                DebugUtils.printExceptionToTrace("VSVM: COMException", ex);
            }
            catch (NullReferenceException ex)
            {
                DebugUtils.printExceptionToTrace("VSVM: NullReferenceException", ex);
            }
            catch (InvalidOperationException ex)
            {
                DebugUtils.printExceptionToTrace("VSVM: InvalidOperationException", ex);
            }
        }

        /// <summary>
        /// Main constructor used by the page; it sets up the placeholder item, both timers and the
        /// worker.
        /// </summary>
        public VideoSharingViewModel(Microsoft.Phone.Controls.PhoneApplicationPage page, Dispatcher Dispatcher)
            : base(page, null)
        {
            this.openNowPlaying = AppUtils.GetOpenNowPlaying();
            AppUtils.SetOpenNowPlaying(false);
            // The cast requires the page to be a VideoSharingScreen, because play-state changes
            // are forwarded to it.
            this.view = (VideoSharingScreen)page;

            this.emptyVideo = new VideoItem(new ImageItem(0xffffffff, MediaSharing.ArtSize.Thumbnail, false, 0, 0, (byte[])null));
            this.vidNowplaying = this.emptyVideo;

            this.seekPoller = new DispatcherTimer();
            this.seekPoller.Interval = new TimeSpan(0, 0, 0, 1);
            this.seekPoller.Tick += new EventHandler(this.seekPoller_Tick);

            this.seekSyncTimer = new DispatcherTimer();
            // The short first interval gives an early position sync; seekSyncTimer_Tick then
            // widens it to 20 seconds.
            this.seekSyncTimer.Interval = new TimeSpan(0, 0, 0, 5);
            this.seekSyncTimer.Tick += new EventHandler(this.seekSyncTimer_Tick);

            // Asynchronous DMR Worker
            this.dmrWorker = new BackgroundWorker();
            this.dmrWorker.WorkerReportsProgress = false;
            this.dmrWorker.WorkerSupportsCancellation = false;
            // DoWork runs DMRStartRequest on a pool thread; RunWorkerCompleted runs DMRComplete on
            // the thread that called RunWorkerAsync.
            this.dmrWorker.DoWork += new DoWorkEventHandler(this.DMRStartRequest);
            this.dmrWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.DMRComplete);

            // ViewOnNavigatedTo removes and re-adds this handler, and ViewUnloaded removes it.
            mydmr.SharingStatus.PropertyChanged += new PropertyChangedEventHandler(this.VideoSharingViewModel_PropertyChanged);
        }

        /// <summary>
        /// Handles the PropertyChanged event of the VideoSharingViewModel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void VideoSharingViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to Sharing are forwarded, and they re-raise both Sharing and
            // NotSharing, because both are derived from the same status.
            if (e.PropertyName == "Sharing" && this.HasPropertyChanged())
            {
                this.SendSharingUpdate();
            }
        }
        #endregion

        #region Properties
        public bool Sharing
        {
            get { return mydmr.SharingStatus.Sharing; }
            set { }
        }

        public bool NotSharing
        {
            get { return !mydmr.SharingStatus.Sharing; }
        }

        public bool SharingEnabled
        {
            get
            {
                return this.sharingenabled;
            }
            set
            {
                this.sharingenabled = value;
                // Posted to the UI dispatcher because DMRStartRequest sets this property from the
                // worker thread.
                Deployment.Current.Dispatcher.BeginInvoke(
                    () =>
                    {
                        this.SendPropertyChangedEvent("SharingEnabled");
                    });
            }
        }

        public bool AllowSharing
        {
            set
            {
                // Turning sharing on persists the setting and starts playing the current item; if
                // a command is running, the setting is still saved but no play is started.
                if (value)
                {
                    this.allowSharing = value;

                    AppUtils.SetAllowSharing(this.allowSharing);

                    if (!this.dmrWorker.IsBusy)
                    {
                        this.operation = DMROperations.Play;
                        this.dmrWorker.RunWorkerAsync(this.vidNowplaying);
                    }
                }
                else if (value == false)
                {
                    // The shared status changes first, so the indicator shows "not sharing" even
                    // if the stop command has to wait for a running one.
                    mydmr.SharingStatus.State = DMRSharingStatus.ShareState.NotSharing;

                    this.allowSharing = value;

                    AppUtils.SetAllowSharing(this.allowSharing);

                    // The worker is done only once its completion has run on this thread, so this thread cannot wait for it: DMRComplete switches then
                    this.allowSharingPending = this.dmrWorker.IsBusy;

                    // Timers are stopped and elapsed time is reset to 0 before the stop command,
                    // so no poll or tick races it.
                    if (!this.dmrWorker.IsBusy)
                    {
                        this.operation = DMROperations.Stop;
                        this.seekPoller.Stop();
                        this.seekSyncTimer.Stop();
                        this.ElapsedTime = 0;
                        this.dmrWorker.RunWorkerAsync();
                    }
                }
            }

            get
            {
                return this.allowSharing;
            }
        }

        public int ElapsedTime
        {
            get
            {
                return this.timeElapsed;
            }

            set
            {
                // Clamps to the length: with length 60000 and value 61000, timeElapsed becomes
                // 60000 and RemainingTime reads 0.
                if (value >= this.length)
                {
                    this.timeElapsed = this.length;
                }
                else
                {
                    this.timeElapsed = value;
                }

                // RemainingTime has no setter of its own, so its notification is raised here
                // together with ElapsedTime's.
                if (this.HasPropertyChanged())
                {
                    Deployment.Current
                    .Dispatcher
                    .BeginInvoke(() =>
                    {
                        this.SendPropertyChangedEvent("ElapsedTime");
                    });

                    Deployment.Current
                    .Dispatcher
                    .BeginInvoke(() =>
                    {
                        this.SendPropertyChangedEvent("RemainingTime");
                    });
                }
                }
            }

        /// <summary>
        /// Derived value: with length 90000 and elapsed 30000 it returns 60000.
        /// </summary>
        public int RemainingTime
        {
            get { return this.length - this.timeElapsed; }
        }

        public int VideoLength
        {
            get { return this.length; }

            set
            {
                // Setting the length does not re-clamp the current elapsed time; the next
                // ElapsedTime assignment does.
                this.length = value; 

                if (this.HasPropertyChanged())
                {
                    Deployment.Current
                    .Dispatcher
                    .BeginInvoke(() =>
                    {
                        this.SendPropertyChangedEvent("VideoLength");
                    });
                }
            }
        }

        public VideoItem NowPlaying
        {
            get { return this.vidNowplaying; }

            set 
            {   
                // Assigning the current value again still posts a notification, which ViewLoaded
                // uses to refresh bindings.
                this.vidNowplaying = value;

                if (this.HasPropertyChanged())
                {
                    Deployment.Current
                    .Dispatcher
                    .BeginInvoke(() =>
                    {
                        this.SendPropertyChangedEvent("NowPlaying");
                    });
                }
            }
        }

        #region ListenerStarted

        public override void ViewOnNavigatedTo(IDictionary<string, string> args, NavigationEventArgs e)
        {
            base.ViewOnNavigatedTo(args, e);

            // Removing before adding keeps a single subscription on repeated visits, since
            // removing a handler that is not attached has no effect.
            mydmr.SharingStatus.PropertyChanged -= new PropertyChangedEventHandler(this.VideoSharingViewModel_PropertyChanged);
            mydmr.SharingStatus.PropertyChanged += new PropertyChangedEventHandler(this.VideoSharingViewModel_PropertyChanged);

            // Full setup runs only once until loaded is cleared; later visits just resync with the
            // renderer.
            if (!this.loaded)
            {
                // DLNA Logo Certification - DMC - Test case C-HTTPGET-BI-9
                try
                {
                    // In now-playing mode the renderer's playlist is left as is, so the running
                    // playback continues.
                    if (!this.openNowPlaying)
                    {
                        mydmr.Playlist.Reset(MediaItemBase.MediaExtendedType.Video);
                        mydmr.Playlist.ToggleAutoAdvance(false);
                    }
                }
                catch (COMException ex)
                {
                    DebugUtils.printExceptionToTrace("VSVM: ViewOnNavigatedTo()," ,ex);
                    // If the renderer cannot be reached, the page navigates back rather than show
                    // controls for a playlist that could not be reset.
                    this.view.NavigationService.GoBack();
                }
                catch (DMRException ex2)
                {
                    DebugUtils.printExceptionToTrace("VSVM: ViewOnNavigatedTo()," ,ex2);
                    this.view.NavigationService.GoBack();
                }

                // Now-playing mode shows the last successfully shared item; otherwise the item
                // stored by the caller is used.
                if (this.openNowPlaying && mydmr.SharingStatus.LastSuccessfullyShared != null)
                {
                    this.vidNowplaying = (VideoItem)mydmr.SharingStatus.LastSuccessfullyShared;
                }
                else
                {
                    // Issue: Dlna-9 
                    // wrong bulb image is displayed after closing video file in Sharing page and 
                    // switching to play list page, indicating still sharing even though not like
                    // picture not sharing.
                    this.vidNowplaying = AppUtils.GetVideoItemData();
                    // Records a new video library as the last now-playing source for this fresh
                    // playback.
                    mydmr.SharingStatus.LastNowPlayingLibrary = new VideoLibraryFast();
                }

                this.allowSharing = AppUtils.GetAllowSharing();
                this.SendAllowSharingUpdate();

                try
                {
                    // In now-playing mode the length comes from the last shared item, and the page
                    // goes back if that item is not a video.
                    if (this.openNowPlaying)
                    {
                        if ((mydmr.SharingStatus.LastSuccessfullyShared != null) && (mydmr.SharingStatus.LastSuccessfullyShared.MediaType == MediaItemBase.MediaExtendedType.Video))
                        {
                            this.VideoLength = (int)((VideoItem)mydmr.SharingStatus.LastSuccessfullyShared).Length;
                        }
                        else
                        {
                            this.view.NavigationService.GoBack();
                        }
                    }
                    else
                    {
                        this.VideoLength = (int)this.vidNowplaying.Length;
                    }
                }
                catch (COMException ex)
                {
                    DebugUtils.printExceptionToTrace(
                       "Error loading recent videos",
                        ex);
                }
                catch (DMRException ex1)
                {
                    DebugUtils.printExceptionToTrace(
                        "Error loading recent videos",
                        ex1);
                }

                this.loaded = true;

                // In now-playing mode ViewLoaded starts nothing, so the renderer state is read now
                // and position tracking starts at once.
                if (this.openNowPlaying)
                {
                    this.GetDMRState();
                    this.seekPoller.Start();
                    this.seekSyncTimer.Start();
                }
            }
            else
            {
                // Returning to a loaded page only reads the renderer state so the controls match
                // it.
                this.GetDMRState();
            }
        }

        public override void ViewOnNavigatedFrom(NavigationEventArgs e)
        {
            base.ViewOnNavigatedFrom(e);
            // Timers are stopped on every navigation away; they restart via GetDMRState or a
            // Playing event on return.
            this.seekPoller.Stop();
            this.seekSyncTimer.Stop();

            if (e.NavigationMode == NavigationMode.Back)
            {
                // On back navigation the item's image stream is dropped.
                this.vidNowplaying.ImageStream = null;
            }
        }

        public void BackKeyPressed()
        {
            // Clearing loaded makes a later navigation to this instance redo the full setup.
            this.loaded = false;

            // The null checks cover instances built with the single-argument constructor, which
            // creates no timers.
            if (this.seekPoller != null)
            {
                this.seekPoller.Stop();                
            }

            if (this.seekSyncTimer != null)
            {
                this.seekSyncTimer.Stop();
            }
        }

        public override void ViewLoaded()
        {
            // Moving to now playing support
            if (!this.openNowPlaying)
            {
                if (!this.started)
                {
                    // Reassigning the same item raises NowPlaying so the bound view picks it up.
                    this.NowPlaying = this.vidNowplaying;
                    var largeimage = this.vidNowplaying.SavedLargeImage;

                    if (this.allowSharing)
                    {
                        this.PlayContent(this.vidNowplaying);
                    }

                    this.started = true;
                }
            }
        }

        public void ViewUnloaded()
        {
            // Stops the timers and detaches from the sharing status so the view model gets no
            // updates while unloaded.
            this.seekPoller.Stop();
            this.seekSyncTimer.Stop();

            mydmr.SharingStatus.PropertyChanged -= new PropertyChangedEventHandler(this.VideoSharingViewModel_PropertyChanged);
        }
        #endregion

        #endregion
        #region Methods
        public override void PlayContent(MediaShareMediaItem media)
        {
            // Ignored while another command runs; the caller is not told it was dropped.
            if (!this.dmrWorker.IsBusy)
            {
                this.operation = DMROperations.Play;
                this.dmrWorker.RunWorkerAsync(media);
            }
        }

        public override void PauseContent()
        {
            // Play/pause needs sharing to be allowed and the worker to be idle; vmPauseContent
            // decides whether to resume, replay or pause.
            if (!this.dmrWorker.IsBusy && this.allowSharing)
            {
                this.operation = DMROperations.PlayPause;
                this.dmrWorker.RunWorkerAsync();
            }
        }

        public override void PreviousContent()
        {
        }

        public override void NextContent()
        {
        }

        public void SeekStarted()
        {
            // Called when the user starts dragging, so neither the local tick nor a poll moves the
            // position during the drag.
            this.seekPoller.Stop();
            this.seekSyncTimer.Stop();
        }

        public void Seeking(int seektime)
        {
            // Preview only: updates the local elapsed time (clamped by ElapsedTime) without
            // contacting the renderer.
            if (this.allowSharing)
            {
                this.ElapsedTime = seektime;
            }
        }

        public void PressSeek(int seektime)
        {
            if (this.allowSharing)
            {
                // An idle worker runs the seek with polling paused; DMRComplete restarts both
                // timers afterwards.
                if (!this.dmrWorker.IsBusy)
                {
                    this.operation = DMROperations.Seek;
                    this.seekPoller.Stop();
                    this.seekSyncTimer.Stop();
                    this.dmrWorker.RunWorkerAsync(seektime);
                }
                else if (this.dmrWorker.IsBusy)
                {
                    // If a command is running, the seek target is dropped and a position poll is
                    // requested, so the slider snaps back to the renderer's real position.
                    this.pollPosition = true;
                }
            }
        }

        public void SetPlayState(RendererState state)
        {
            // The view is updated first; then the timers follow the state: both run only while
            // Playing.
            this.view.SetPlayState(state);

            switch (state)
            {
                case RendererState.Stopped:
                    this.seekPoller.Stop();
                    this.seekSyncTimer.Stop();

                    break;
                case RendererState.Paused:
                    
                    this.seekPoller.Stop();
                    this.seekSyncTimer.Stop();
        
                    break;

                case RendererState.Playing:
                    
                    this.seekPoller.Start();
                    this.seekSyncTimer.Start();

                    break;
 
            }
        }

        public override void StopContent()
        {
            // Timers are stopped before the stop command; DMRComplete then reports Stopped to the
            // view.
            if (!this.dmrWorker.IsBusy)
            {
                this.operation = DMROperations.Stop;
                this.seekPoller.Stop();
                this.seekSyncTimer.Stop();
                this.dmrWorker.RunWorkerAsync();
            }
        }
        #endregion

        #region Callback Functions
        public override void NewContentSelected(MediaShareMediaItem media)
        {
        }
        #endregion
        #region dmrMethods

        /// <summary>
        /// Runs on the worker thread; its property setters post their notifications to the UI
        /// dispatcher.
        /// </summary>
        private void vmPlayContent(MediaShareMediaItem media)
        {
            // DLNA Logo Certification - DMC - Test Case - C-HTTPGET-BI-12
            try
            {
                this.NowPlaying = (VideoItem)media;
                // The length is set before playback starts, so ElapsedTime clamping uses the new
                // item's length.
                this.VideoLength = (int)this.NowPlaying.Length;

                // Create a new MediaPlaylist object and play content.  Original playlist is destroyed
                mydmr.Playlist.Play(media);                
            }
            catch (COMException ex)
            {
                DebugUtils.printExceptionToTrace("VSVM: vmPlayContent()," ,ex);
            }
            catch (DMRException ex1)
            {
                DebugUtils.printExceptionToTrace("VSVM: vmPlayContent()," ,ex1);
            }
        }

        private void vmStopContent()
        {
            try
            {
                mydmr.Stop();
            }
            catch (COMException ex)
            {
                DebugUtils.printExceptionToTrace("VSVM: vmStopContent()," ,ex);
            }
            catch (DMRException ex1)
            {
                DebugUtils.printExceptionToTrace("VSVM: vmStopContent()," ,ex1);
            }
        }

        /// <summary>
        /// Toggles by the renderer's current state: paused resumes and requests a position poll,
        /// idle replays the current item, and any other state pauses.
        /// </summary>
        private void vmPauseContent()
        {
            int state = 0;

            // DLNA Logo Certification - DMC - Test Case - C-HTTPGET-BI-14
            try
            {
                state = (int)DMR.State;

                if (state == DMR.STATE_PAUSED) 
                {
                    DMR.Play();
                    this.pollPosition = true;
                    this.VideoLength = (int)this.vidNowplaying.Length;
                }
                else if (state == DMR.STATE_IDLE)
                {
                    if (this.NowPlaying != null)
                    {
                        mydmr.Playlist.Play(this.NowPlaying);
                    }
                }
                else
                {
                    DMR.Pause();
                }
            }
            catch (COMException ex)
            {
                DebugUtils.printExceptionToTrace("VSVM: vmPauseContent()," ,ex);
            }
            catch (DMRException ex1)
            {
                DebugUtils.printExceptionToTrace("VSVM: vmPauseContent()," ,ex1);
            }
        }

        private void vmSeekContent(int target)
        {
            try
            {
                int seekTarget = target;

                // Error case on servers which don't support drag seek when it actually plays the video
                if (target >= this.VideoLength)
                {
                    seekTarget = target - 1000; // seek back one second

                    if (seekTarget < 0)
                    {
                        seekTarget = 500; // Middle seek
                    }
                }

                DMR.Seek(seekTarget);
                // The local elapsed time is set to the target sent, not to a position read back
                // from the renderer.
                this.ElapsedTime = seekTarget;
            }
            catch (COMException ex)
            {
                DebugUtils.printExceptionToTrace("VSVM: vmSeekContent()," ,ex);
            }
            catch (DMRException ex1)
            {
                DebugUtils.printExceptionToTrace("VSVM: vmSeekContent()," ,ex1);
            }
        }

        /// <summary>
        /// On renderer failure the current local elapsed time is returned, so the Update leaves the
        /// position unchanged.
        /// </summary>
        private void vmUpdatePlaytime(out int playtime)
        {
            try
            {
                DMR.UpdatePlaytime(out playtime);
            }
            catch (COMException ex)
            {
                DebugUtils.printExceptionToTrace("VSVM: vmUpdatePlaytime()," ,ex);
                playtime = this.timeElapsed;
            }
            catch (DMRException ex1)
            {
                DebugUtils.printExceptionToTrace("VSVM: vmUpdatePlaytime()," ,ex1);
                playtime = this.timeElapsed;
            }
        }

        #endregion
        #region callback events and handlers
        private void seekPoller_Tick(object sender, EventArgs e)
        {
            // OSP-946 - reflects time elapsed even when connection is lost.
            this.ElapsedTime += 1000;
            
            // UC Agent audio/video response handling
            if (this.pollPosition)
            {
                // If the worker is busy, pollPosition stays set and the next tick tries again.
                if (!this.dmrWorker.IsBusy)
                {
                    this.pollPosition = false;
                    this.operation = DMROperations.Update;
                    // Both timers are paused during the Update and restarted by DMRComplete, so
                    // the local count resumes from the value read.
                    this.seekPoller.Stop();
                    this.seekSyncTimer.Stop();
                    this.dmrWorker.RunWorkerAsync();
                }
            }
        }

        private void seekSyncTimer_Tick(object sender, EventArgs e)
        {
            // LP29-3821 -> once initial state received, slow down seek polling to reduce load
            this.pollPosition = true;
            this.seekSyncTimer.Interval = new TimeSpan(0, 0, 0, 20);
            this.seekSyncTimer.Start();
        }
        #endregion
        #region DMR_interaction
        protected override void DMREventHandler(DMREvent dmrEvent, PropertyChangedEventArgs args)
        {
            // Events that HandleZuneConnect handles go no further.
            if (!this.HandleZuneConnect(dmrEvent, args))
            {
                if (args.PropertyName == "DMRState")
                {
                    uint state = (uint)dmrEvent.Data;

                    switch (state)
                    {
                        // Idle means playback ended, so the controls show stopped and the elapsed
                        // time goes back to 0.
                        case DMR.STATE_IDLE:
                            this.SetPlayState(RendererState.Stopped);            
                            this.ElapsedTime = 0;
                            break;
                        case DMR.STATE_PLAYING:
                            // A Playing event also requests a position poll and refreshes
                            // AllowSharing, since playback may have been started elsewhere.
                            this.pollPosition = true;
                            this.SetPlayState(RendererState.Playing);
                            this.SendAllowSharingUpdate();
                            break;
                        // A renderer in the Stopped state is shown as Paused, not Stopped.
                        case DMR.STATE_STOPPED:
                            this.SetPlayState(RendererState.Paused);
                            break;
                        case DMR.STATE_PAUSED:
                            this.SetPlayState(RendererState.Paused);
                            break;
                    }
                }
                else if (args.PropertyName == "DMRMediaError")
                {
                    uint mediaError = (uint)dmrEvent.Data;
                    // A media error shows the controls as stopped, which also stops both timers.
                    this.SetPlayState(RendererState.Stopped);
                }
                else if (args.PropertyName == "DMRConnection")
                {
                    DMRConnection connection = (DMRConnection)dmrEvent.Data;

                    if (connection.State == DMRConnection.StateType.disconnected)
                    {
                        // A disconnect is reported only when the page is in the foreground.
                        // Clearing loaded makes the next visit repeat the full setup.
                        if (this.InForeground)
                        {
                            this.loaded = false;
                            MainPage.Show(AppResources.NwwpDLNAConnectionFailedText,
                                AppResources.NwwpDLNAConnectToAnotherDeviceText,
                                AppResources.NwwpDLNAOkButtonText,
                                AppResources.NwwpDLNASetupButtonText,
                                115, 20 * 23 + 15, 23);
                            this.SetPlayState(RendererState.Stopped);
                        }
                    }
                }

            }
        }
        #region Sync_method_calls
        /// <summary>
        /// Gets the state of the DMR.
        /// </summary>
        private void GetDMRState()
        {
            // Reads the renderer state synchronously on the calling thread, unlike the worker
            // commands.
            uint state = 0;

            try
            {
                state = DMR.State;

                // Only a playing or paused renderer needs checking that it holds this page's
                // video; any other state shows stopped.
                if (state == DMR.STATE_PLAYING || state == DMR.STATE_PAUSED)
                {
                    this.pollPosition = true;

                    string videoIds; 
                    MediaSharing.MediaType mediaType;

                    if (this.openNowPlaying && mydmr.SharingStatus.LastSuccessfullyShared != null)
                    {
                        mediaType = (MediaSharing.MediaType)mydmr.SharingStatus.LastSuccessfullyShared.MediaType;
                        if( mediaType == MediaSharing.MediaType.Video)
                        {
                            this.NowPlaying = (VideoItem)mydmr.SharingStatus.LastSuccessfullyShared;
                        }
                    }
                    else
                    {
                        // Outside now-playing mode, the renderer's playlist is read, and if its
                        // first id differs from the current item, the placeholder is shown
                        // instead.
                        DMRPlaylist.PlaylistGet(out videoIds, out mediaType);

                        uint[] ids = MediaComConverters.StringToArrayUInt32(videoIds);
                        if (ids[0] != this.vidNowplaying.MediaId)
                        {
                            this.vidNowplaying = this.emptyVideo;
                        }
                    }

                    if (mediaType == MediaSharing.MediaType.Video)
                    {
                        // The raw renderer state value is cast straight to RendererState.
                        this.SetPlayState((RendererState)state);
                    }
                    else
                    {
                        this.SetPlayState(RendererState.Stopped);
                    }
                }
                else
                {
                    this.SetPlayState(RendererState.Stopped);
                }

            }
            catch (COMException ex)
            {
                DebugUtils.printExceptionToTrace("VSVM: GetDMRState()," ,ex);
            }
            catch (DMRException ex1)
            {
                DebugUtils.printExceptionToTrace("VSVM: GetDMRState()," ,ex1);
            }
        }
        #endregion
        #region Async_method_calls

        /// <summary>
        /// Worker-thread side of every command: it reads the operation chosen by the caller and
        /// passes e.Argument in the type that command expects (VideoItem or int).
        /// </summary>
        private void DMRStartRequest(object sender, DoWorkEventArgs e)
        {
            // DMR control must be disabled while background work is running
            this.SharingEnabled = false;

            switch (this.operation)
            {
                case DMROperations.Play:
                    this.vmPlayContent((VideoItem)e.Argument);
                    break;
                case DMROperations.PlayPause:
                    this.vmPauseContent();
                    break;
                case DMROperations.Stop:
                    this.vmStopContent();
                    break;
                case DMROperations.Seek:
                    this.vmSeekContent((int)e.Argument);
                    break;
                case DMROperations.Update:
                    int playtime = 0;
                    this.vmUpdatePlaytime(out playtime);
                    // The playtime is read on the worker thread and stored here; ElapsedTime
                    // clamps it and posts the notification.
                    this.ElapsedTime = playtime;
                    break;

            }

            // DMR Control available after worker thread returns
            this.SharingEnabled = true;
        }

        /// <summary>
        /// Runs after DoWork on the thread that started the worker. Play and Stop update the view
        /// and timers; Seek and Update restart the timers paused before they began; PlayPause waits
        /// for a renderer event.
        /// </summary>
        private void DMRComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            switch (this.operation)
            {
                case DMROperations.Play:
                this.SetPlayState(RendererState.Playing);
                break;

                case DMROperations.Stop:
                this.SetPlayState(RendererState.Stopped);
                break;

                case DMROperations.Seek:
                this.seekPoller.Start();
                this.seekSyncTimer.Start();
                break;

                case DMROperations.Update:
                this.seekPoller.Start();
                this.seekSyncTimer.Start();
                break;

                default:
                break;
            }

            // Re-applying the stored value with the worker now idle runs the deferred stop; if
            // sharing was turned back on in the meantime, it starts playback instead.
            if (this.allowSharingPending)
            {
                this.allowSharingPending = false;
                this.AllowSharing = this.allowSharing;
            }
        }

        #endregion

        private void SendSharingUpdate()
        {
            // Both notifications are posted to the UI dispatcher, because the sharing status may
            // change on another thread.
            if (this.HasPropertyChanged())
            {
                Deployment.Current
                .Dispatcher
                .BeginInvoke(() =>
                {
                    this.SendPropertyChangedEvent("Sharing");
                });

                Deployment.Current
                .Dispatcher
                .BeginInvoke(() =>
                {
                    this.SendPropertyChangedEvent("NotSharing");
                });
            }
        }

        private void SendAllowSharingUpdate()
        {
            // Posted to the UI dispatcher, since DMR events and navigation both call this.
            if (this.HasPropertyChanged())
            {
                Deployment.Current
                .Dispatcher
                .BeginInvoke(() =>
                {
                    this.SendPropertyChangedEvent("AllowSharing");
                });
            }
        }
        #endregion
        #region sharing_menu_events
        /// <summary>
        /// Redirect to SlideShow page which will add the current video to the slide show.
        /// </summary>
        internal void AddToSlideShow()
        {
            // Tell the slideshow page to what slideshow to play
            this.parentPage.NavigationService.Navigate(new Uri("/View/Pages/SlideShow/SlideShowPage.xaml" + "?mediaid=" + this.vidNowplaying.MediaId.ToString() + "&mediatype=" + ((uint)MediaSharing.MediaType.Image).ToString(), UriKind.Relative));
        }
        #endregion
    }
}
