/*
 * Shows a photo library as a swipeable strip of three images and shares the centred photo through
 * the mydmr playlist. The first navigation picks the start item: a waiting hub picture, the last
 * shared photo, or the library's current media. It then fills the three images and may start a
 * Play at once. Each swipe rotates three Image objects among left, middle and right slots and
 * moves playlistIndex by one. It then restarts a one-second timer whose tick queues a Play of the
 * new current item. All Play and Stop calls run on the single dmrWorker, and the shared operation
 * field chooses which one runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Resources;
using DlnaApplication.L10n;
using DlnaApplication.Model;
using DlnaApplication.Utils;
using System.Threading;
using System.ComponentModel;
using System.Windows.Threading;

namespace DlnaApplication.ViewModel.Classes
{
    public class NewImageSharingViewModel : PageViewModel
    {
        #region Private fields
        /// <summary>
        /// Read by DMRStartRequest and DMRComplete to choose the work; it is set just before each
        /// RunWorkerAsync, so it names the operation of the run in progress.
        /// </summary>
        private enum DMROperations { Idle = 0, Play, Stop };
        private const double topmargin = 0;
        private const double bottommargin= 0;
        private const double rightmargin= 0;
        /// <summary>
        /// Left offsets of the side images, one slide width either side of the current image at 0.
        /// </summary>
        private const double prevImageLeftMargin = -480;
        private const double nextImageLeftMargin = 480;
        private const double baseV = 15;
        private const double divV = 100;

        /// <summary>
        /// Re-read from AppUtils on the first navigation, and written back there by the
        /// AllowSharing setter.
        /// </summary>
        private bool allowSharing = AppUtils.GetAllowSharing();
        private bool sliding;

        /// <summary>
        /// Set once ViewOnNavigatedTo has built the strip or handled a connection error; the branch
        /// that goes back for a non-photo returns before setting it.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// Item centred by the latest swipe, recorded when the sharing timer is restarted and
        /// cleared after a Play completes.
        /// </summary>
        private XnaImageItem pendingImageItem;
        private XnaImageItem currentImageItem;
        
        private Image nextImage;
        private Image currentImage;
        private Image previousImage;
        /// <summary>
        /// The three margins place previous, current and next side by side; they are never
        /// reassigned.
        /// </summary>
        private Thickness nextImageMargin = new Thickness(nextImageLeftMargin, topmargin, rightmargin, bottommargin);
        private Thickness previousImageMargin = new Thickness(prevImageLeftMargin, topmargin, rightmargin, bottommargin);
        private Thickness currentImageMargin = new Thickness(0, topmargin, rightmargin, bottommargin);

        /// <summary>
        /// Slot references over the same three Image objects as previousImage, currentImage and
        /// nextImage; swipes rotate these, while the public image properties keep returning the
        /// fixed fields.
        /// </summary>
        private Image leftImage;
        private Image middleImage;
        private Image rightImage;

        private DispatcherTimer sharingTimer;
        /// <summary>
        /// Index of the current item in Images; the swipe methods keep it within 0 to Count - 1.
        /// </summary>
        private int playlistIndex;
        /// <summary>
        /// Taken from the OpenNowPlaying setting at construction; when true the page reopens the
        /// last shared photo instead of the library's current media.
        /// </summary>
        private bool showNowPlaying;
        private BackgroundWorker dmrWorker;
        private BackgroundWorker waiter;
        private DMROperations operation;
        /// <summary>
        /// True when a sharing switch arrived while dmrWorker was busy; DMRComplete then reapplies
        /// AllowSharing.
        /// </summary>
        private bool allowSharingPending;
        #endregion Private fields

        #region Public fields

        public Image NextImage { get { return nextImage; } }
        public Image CurrentImage { get { return currentImage; } }
        public Image PreviousImage { get { return previousImage; } }
        public Thickness PreviousImageMargin { get { return previousImageMargin; } }
        public Thickness CurrentImageMargin { get { return currentImageMargin; } }
        public Thickness NextImageMargin { get { return nextImageMargin; } }
        /// <summary>
        /// The notification is posted through the dispatcher, and only when HasPropertyChanged()
        /// returns true, so the setter can be called off the UI thread.
        /// </summary>
        public bool Sliding { get { return sliding; } set {
            sliding = value;
                if (base.HasPropertyChanged())
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            this.SendPropertyChangedEvent("Sliding");
                        });
                }
            }
        }

        private bool sharingenabled = true;
        /// <summary>
        /// Cleared by DMRStartRequest on the worker thread for the length of each operation; the
        /// setter posts its notification through the dispatcher so bindings update on the UI
        /// thread.
        /// </summary>
        public bool SharingEnabled { 
            get 
            { 
                return sharingenabled;
            }
            set
            {
                sharingenabled = value;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    this.SendPropertyChangedEvent("SharingEnabled");
                });
            } 
        }
        #endregion Public fields

        public NewImageSharingViewModel(Page parent, Dispatcher dispatcher)
            : base(parent, null)
        {

            // The flag is read once and reset to false right after, so it affects only this
            // construction.
            showNowPlaying = AppUtils.GetOpenNowPlaying();
            AppUtils.SetOpenNowPlaying(false);

            // Debounce for swipes: UpdateImagesBindings restarts it, so its tick fires 1000 ms
            // after the last swipe.
            sharingTimer = new DispatcherTimer();
            sharingTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
            sharingTimer.Tick += new EventHandler(sharingTimer_Tick);

            // One worker serialises all Play and Stop calls; every caller checks IsBusy first,
            // since RunWorkerAsync on a busy worker throws.
            dmrWorker = new BackgroundWorker();
            dmrWorker.WorkerReportsProgress = false;
            dmrWorker.WorkerSupportsCancellation = false;
            dmrWorker.DoWork += new DoWorkEventHandler(DMRStartRequest);
            dmrWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DMRComplete);

            // Sleeps on its own thread, then queues a Play once dmrWorker is free; cancellation is
            // checked only before the polling starts.
            waiter = new BackgroundWorker();
            waiter.WorkerReportsProgress = false;
            waiter.WorkerSupportsCancellation = true;
            waiter.DoWork += new DoWorkEventHandler(WaiterStart);

            currentImage = new Image();
            nextImage = new Image();
            previousImage = new Image();

            // Initially each slot points at the matching field.
            leftImage = previousImage;
            middleImage = currentImage;
            rightImage = nextImage;
        }

        public override void ViewLoaded()
        {

        }

        public override void ViewOnNavigatedFrom(NavigationEventArgs e)
        {
            base.ViewOnNavigatedFrom(e);
        }

        /// <summary>
        /// Call this method when application is closed permanently.
        /// Removes event handling so the system can garbage collect this object
        /// </summary>
        public override void CleanReferences()
        {
            // Handlers are removed with new delegate instances; this works because delegates that
            // wrap the same method on the same object compare equal.
            base.CleanReferences();
            if (sharingTimer != null)
                sharingTimer.Tick -= new EventHandler(sharingTimer_Tick);
            
            if (dmrWorker != null)
            {
                dmrWorker.DoWork -= new DoWorkEventHandler(DMRStartRequest);
                dmrWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(DMRComplete);
            }

            if(waiter != null)
            {
                waiter.DoWork -= new DoWorkEventHandler(WaiterStart);
            }
        }

        public void ViewUnloaded()
        {
        }

        #region XnaImageList property
        public XnaImageLibrary Media
        {
            get
            {
                // With showNowPlaying the library is the one last shared; otherwise app media that
                // is not an XnaImageLibrary yields null through the as cast.
                if (showNowPlaying)
                    return (XnaImageLibrary)DMR.instance.SharingStatus.LastNowPlayingLibrary;
                return AppUtils.GetAppMedia2Data() as XnaImageLibrary;
            }
        }

        /// <summary>
        /// Same library as Media; every read re-evaluates Media.
        /// </summary>
        public XnaImageLibrary Images
        {
            get
            {
                return Media;
            }
        }
        #endregion XnaImageList property

        #region PicturesViewUI property
        public SharePicture SharingUI
        {
            get
            {
                // The cast throws if the parent page is not a SharePicture.
                return (SharePicture)ParentPage;
            }
        }
        #endregion PicturesViewUI property

        public override void NextContent()
        {
        }

        public override void PreviousContent()
        {
        }

        public override void ViewOnNavigatedTo(IDictionary<string, string> args, NavigationEventArgs e)
        {
            base.ViewOnNavigatedTo(args, e);
            // The first visit builds the strip; later visits only try to restart sharing in the
            // else branch.
            if(!loaded)
            {
                allowSharing = AppUtils.GetAllowSharing();
                SendAllowSharingUpdate();
                try
                {
                    // Auto-advance is turned off, so photos change only through the Play calls
                    // made here.
                    mydmr.Playlist.Reset(MediaItemBase.MediaExtendedType.Photo);
                    mydmr.Playlist.ToggleAutoAdvance(false);
                    playlistIndex = 0;
                    uint mid = 0;
                    // A picture from the Pictures hub waits in the image library (PanoramaViewModel.HandlePictureHubEntry)
                    ImageLibrary hubImages = (ImageLibrary)AppUtils.GetAppImageData();
                    if (!showNowPlaying && hubImages != null && hubImages.CurrentExternalId != null && hubImages.Count > 0)
                    {
                        // Clearing the id lets a later navigation fall through to the library path
                        // instead of replaying the hub picture.
                        hubImages.CurrentExternalId = null;
                        currentImage.Source = ((ExternalImage)hubImages[0]).Bitmap;
                        // The hub picture is played as a whole library with UInt32.MaxValue as the
                        // id; previous and next images stay empty and no worker run is started.
                        mydmr.Playlist.Play(MediaSharing.MediaType.IntegratedPhoto, hubImages, UInt32.MaxValue);
                        loaded = true;
                        return;
                    }
                    // Reopening needs the last shared item to be a photo and a library to exist;
                    // otherwise the page goes back without setting loaded.
                    if (showNowPlaying)
                    {
                        var mi = DMR.instance.SharingStatus.LastSuccessfullyShared;
                        if (mi.MediaType == MediaItemBase.MediaExtendedType.Photo && Images != null)
                        {
                            mid = mi.MediaId;
                            mi.IsBorderVisible = false;
                        }
                        else
                        {
                            ParentPage.NavigationService.GoBack();
                            return;
                        }
                    }
                    else
                        mid = Images.CurrentMedia;
                    
                    // Linear search for the starting id; if none matches, playlistIndex stays 0
                    // and the first image is shown. Example: ids 7, 9, 12 with mid 9 give
                    // playlistIndex 1.
                    for (int i = 0; i < Images.Count; i++)
                        if (Images[i].MediaId == mid)
                        {
                            playlistIndex = i;
                            break;
                        }
                    currentImage.Source = (Images[playlistIndex] as XnaImageItem).OriginalSource();
                    currentImageItem = (Images[playlistIndex] as XnaImageItem);
                    // Neighbours are empty at the ends: index 0 has no previous image, index Count
                    // - 1 no next.
                    if (playlistIndex > 0)
                        previousImage.Source = (Images[playlistIndex-1] as XnaImageItem).OriginalSource();
                    else
                        previousImage.Source = null;
                    if (playlistIndex < Images.Count - 1)
                        nextImage.Source = (Images[playlistIndex + 1] as XnaImageItem).OriginalSource();
                    else
                        nextImage.Source = null;
                    // False skips the timer, because the first Play is started right below instead
                    // of a second later.
                    UpdateImagesBindings(false);
                    // With showNowPlaying the photo is already the last one shared, so no Play is
                    // queued.
                    if (!dmrWorker.IsBusy && allowSharing && !showNowPlaying)
                    {
                        operation = DMROperations.Play;
                        dmrWorker.RunWorkerAsync();
                    }
                }
                catch (DMRConnectionException)
                {
                    // On a connection error, device list and settings entries at the top of the
                    // back stack are dropped so GoBack lands on an earlier page; with one entry or
                    // fewer it goes straight back.
                    int navigationCount = ParentPage.NavigationService.BackStack.Count();
                    if (navigationCount > 1)
                        while (ParentPage.NavigationService.BackStack.ElementAt(0).Source.ToString().Contains("/Device_list.xaml") || ParentPage.NavigationService.BackStack.ElementAt(0).Source.ToString().Contains("/Settings.xaml"))
                            ParentPage.NavigationService.RemoveBackEntry();
                    ParentPage.NavigationService.GoBack();
                }
                loaded = true;
            }
            else if(mydmr.SharingStatus.State == DMRSharingStatus.ShareState.NotSharing 
                    && (mydmr.ConnectionState == DMRConnection.StateType.connected)
                    && allowSharing && !dmrWorker.IsBusy)
                {
                // Returning to the page restarts sharing when the device is connected but not
                // sharing, sharing is allowed and the worker is free.
                operation = DMROperations.Play;
                dmrWorker.RunWorkerAsync();
                }
        }

        public bool AllowSharing
        {
            get { return allowSharing; }
            set
            {
                // True resumes through Resume; false queues a Stop, or defers it when the worker
                // is busy.
                if (value)
                {
                    Resume();
                }
                else if (!value)
                {
                    // The worker is done only once its completion has run on this thread, so this thread cannot wait for it: DMRComplete switches then
                    allowSharingPending = dmrWorker.IsBusy;
                    if (dmrWorker.IsBusy == false)
                    {
                        operation = DMROperations.Stop;
                        dmrWorker.RunWorkerAsync();
                    }
                }
                // Stored after the call above, so a deferred switch replayed by DMRComplete sees
                // the new value.
                allowSharing = value;
                AppUtils.SetAllowSharing(allowSharing);
            }
        }

        private void SendAllowSharingUpdate()
        {
            if (HasPropertyChanged())
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    this.SendPropertyChangedEvent("AllowSharing");
                });
            }
        }

        private void vmShareImage()
        {
            try
            {
                // Runs on the worker thread; a connection error is traced and swallowed so
                // DMRStartRequest still sets SharingEnabled back to true.
                mydmr.Playlist.Play(currentImageItem);
            }
            catch (DMRConnectionException ex)
            {
                DebugUtils.printExceptionToTrace("NewImageSharingViewModel::vmShareImage", ex);
                return;
            }
        }

        private void vmStopContent()
        {
            try
            {
                // The border change is posted to the dispatcher because this runs on the worker
                // thread.
                Deployment.Current.Dispatcher.BeginInvoke(() => currentImageItem.IsBorderVisible = false);
                mydmr.Stop();
            }
            catch (COMException ex)
            {
                DebugUtils.printExceptionToTrace("NewImageSharingViewModel::vmStopContent", ex);
                return;
            }
        }

        /// <summary>
        /// Stops itself first so it fires once per burst of swipes; if the worker is busy it
        /// restarts and retries a second later.
        /// </summary>
        void sharingTimer_Tick(object sender, EventArgs e)
        {
            sharingTimer.Stop();
            if (!dmrWorker.IsBusy)
            {
                operation = DMROperations.Play;
                dmrWorker.RunWorkerAsync();
            }
            else
            {
                sharingTimer.Start();
            }
        }

        
        
        /// <summary>
        /// Both branches run between SharingEnabled false and true, so SharingEnabled reads false
        /// while an operation is in flight.
        /// </summary>
        private void DMRStartRequest(object sender, DoWorkEventArgs e)
        {
            SharingEnabled = false; //Updates the binding
            switch (operation)
            {
                case (DMROperations.Play):
                    vmShareImage();
                    break;
                case (DMROperations.Stop):
                    vmStopContent();
                    break;
            }
            SharingEnabled = true;
        }

        private void DMRComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // After a Play the pending swipe item is cleared; operation still holds the value set
            // for this run.
            switch (operation)
            {
                case (DMROperations.Play):
                    if (pendingImageItem != null && !dmrWorker.IsBusy)
                    {
                        pendingImageItem = null;
                    }
                    break;
            }

            // Replays the setter with the value stored meanwhile, which starts the deferred Resume
            // or Stop. Example: switching off during a Play sets the flag; when that Play
            // completes, AllowSharing = false queues the Stop.
            if (allowSharingPending)
            {
                allowSharingPending = false;
                AllowSharing = allowSharing;
            }
        }

        /// <summary>
        /// Runs on the waiter's thread: waits 500 ms, then polls every 100 ms until dmrWorker is
        /// idle before queueing a Play.
        /// </summary>
        private void WaiterStart(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(500);
            if (!waiter.CancellationPending)
            {
                while (dmrWorker.IsBusy)
                {
                    Thread.Sleep(100);
                }
                if (dmrWorker.IsBusy == false)
                {
                    operation = DMROperations.Play;
                    dmrWorker.RunWorkerAsync();
                }
            }
        }

        #region DMREventHandler overrides

        protected override void DMREventHandler(DMREvent dmrEvent, PropertyChangedEventArgs args)
        {
            // Connection events that HandleZuneConnect does not take show a failure dialog on
            // disconnect, but only while this page is in the foreground.
            if (!HandleZuneConnect(dmrEvent, args))
            {
                if (args.PropertyName == "DMRConnection")
                {
                    DMRConnection dmrConnection = ((DMRConnection)dmrEvent.Data);
                    if (dmrConnection.State == DMRConnection.StateType.disconnected && InForeground)
                        MainPage.Show(AppResources.NwwpDLNAConnectionFailedText,
                            AppResources.NwwpDLNAConnectToAnotherDeviceText,
                            AppResources.NwwpDLNAOkButtonText,
                            AppResources.NwwpDLNASetupButtonText,
                            115, 475, 23);
                }
            }
        }

        #endregion DMREventHandler overrides

        #region MediaItemViewModel overrides

        public override void NewContentSelected(MediaShareMediaItem media)
        {
        }

        public override void PauseContent()
        {
        }

        public override void StopContent()
        {
            // Stops directly on the calling thread, without dmrWorker and its SharingEnabled
            // toggling.
            mydmr.Stop();
        }

        public override void PlayContent(MediaShareMediaItem item)
        {
        }

        internal void Resume()
        {
            // Queues a Play of currentImageItem, or leaves it to DMRComplete when the worker is
            // busy.
            allowSharingPending = dmrWorker.IsBusy; // DMRComplete switches then, as for AllowSharing
            if (dmrWorker.IsBusy == false)
            {
                operation = DMROperations.Play;
                dmrWorker.RunWorkerAsync();
            }
        }

        #endregion MediaItemViewModel overrides

        #region Gesture Handling
        /// <summary>
        /// Each notification is a separate dispatcher post. With sharing allowed and startTimer
        /// true, the centred item is recorded and the timer restarted, so swipes 300 ms apart share
        /// only the last photo, about a second after the final swipe.
        /// </summary>
        internal void UpdateImagesBindings(bool startTimer = true)
        {
            if (base.HasPropertyChanged())
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                this.SendPropertyChangedEvent("CurrentImage");
                });
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                this.SendPropertyChangedEvent("NextImage");
                });
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                this.SendPropertyChangedEvent("PreviousImage");
                });
            }
            if (allowSharing)
            {
                if (startTimer)
                {
                    
                    pendingImageItem = currentImageItem;
                    sharingTimer.Stop();
                    sharingTimer.Start();
                }
            }
        }

        /// <summary>
        /// Ends are found by comparing MediaId with the first and last library items, not by
        /// playlistIndex.
        /// </summary>
        public bool IsLeftEndReached
        {
            get
            {
                return currentImageItem.MediaId == Images[0].MediaId;
            }
        }

        public bool IsRightEndReached
        {
            get
            {
                return currentImageItem.MediaId == Images[Images.Count - 1].MediaId;
            }
        }

        /// <summary>
        /// Swiping left advances: the old left object becomes the new right slot and is refilled
        /// with the item after the new current. Example: Count 5, index 3 becomes 4 and the right
        /// slot is cleared; at index 4 the index stays but the slots still rotate.
        /// </summary>
        public void ImageGoLeft()
        {
            Image old = leftImage;
            leftImage = middleImage;
            middleImage = rightImage;
            rightImage = old;

            if (playlistIndex < Images.Count - 1)
                playlistIndex++;
            currentImageItem = Images[playlistIndex] as XnaImageItem;

            if (playlistIndex < Images.Count - 1)
                rightImage.Source = (Images[playlistIndex + 1] as XnaImageItem).OriginalSource();
            else
                rightImage.Source = null;
            UpdateImagesBindings();
        }

        /// <summary>
        /// Mirror of ImageGoLeft: the index moves down by one, and the old right object becomes the
        /// left slot with the item before the new current, or null at index 0.
        /// </summary>
        public void ImageGoRight()
        {
            Image old = rightImage;
            rightImage = middleImage;
            middleImage = leftImage;
            leftImage = old;

            if (playlistIndex > 0)
                playlistIndex--;
            currentImageItem = Images[playlistIndex] as XnaImageItem;

            if (playlistIndex > 0)
                leftImage.Source = (Images[playlistIndex - 1] as XnaImageItem).OriginalSource();
            else
                leftImage.Source = null;
            UpdateImagesBindings();
        }

        /// <summary>
        /// Passes the current id and the numeric Photo type as query parameters to the slide show
        /// page.
        /// </summary>
        internal void AddToSlideShow()
        {
            parentPage.NavigationService.Navigate(new Uri("/View/Pages/SlideShow/SlideShowPage.xaml?mediaid=" + currentImageItem.MediaId+"&mediatype="+(uint)MediaItemBase.MediaExtendedType.Photo, UriKind.Relative));
        }
        #endregion Gesture Handling
    }
}
