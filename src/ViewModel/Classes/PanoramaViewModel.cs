/*
 * Drives the app's main panorama page. It loads recently shared media from a singleton database,
 * lays up to seven items onto fixed tiles of the parent MainPage, picks a background picture, and
 * turns a tap on a tile into a navigation to a playlist or now-playing page. Quick share pushes an
 * image or video straight to the connected renderer through a BackgroundWorker. When no renderer
 * is connected, it keeps the pending item, sends the user to settings and resumes when navigation
 * comes back connected. Renderer events and sharing-status changes refresh the play-icon overlay
 * and the Sharing binding, and a completed share reloads the recents.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Media;
using Microsoft.Phone.Shell;
using System.Windows.Navigation;
using MediaSharing;
using DlnaApplication.L10n;
using DlnaApplication.Model;
using DlnaApplication.Utils;

namespace DlnaApplication.ViewModel.Classes
{
    /// <summary>
    /// Designed to serve a panorama view that allows the user to begin a
    /// sharing session and make basic choices about the media to share.
    /// </summary>
    public class PanoramaViewModel : PageViewModel, IMSDDiscoveryUpdateCallback, IDisposable
    {
        #region Local Variables
        /// <summary>
        /// Navigation-argument key whose value is the token of an image handed over by the Picture
        /// Hub; ViewOnNavigatedTo looks for it and removes it.
        /// </summary>
        private const string PictureHubToken = "token";
        /// <summary>
        /// Set when the page was entered with a Picture Hub image; the next navigation to this page
        /// without the token then goes back instead of staying on the panorama.
        /// </summary>
        bool comesFromPictureHub = false;

        /// <summary>
        /// Singleton instance, so this view model reads the same recent-items store as the rest of
        /// the app.
        /// </summary>
        private RecentItems recentItemsDatabase = RecentItems.Instance();

        /// <summary>
        /// Casts the parent page on every access; a null parent gives null, which DrawMainPage
        /// checks before touching any tile.
        /// </summary>
        private MainPage mainPage
        {
            get { return (MainPage)this.ParentPage; }
        }

        /// <summary>
        /// Backing field for Waiting; DMRComplete clears it when the worker ends.
        /// </summary>
        private bool waiting = false;
        /// <summary>
        /// True while a quick share waits for a connection. QuickShare sets it when it sends the
        /// user to settings, and a disconnect after a pushed quick share sets it too.
        /// ViewOnNavigatedTo consumes it on the next Back navigation while connected.
        /// </summary>
        private bool QSInitiated = false;
        /// <summary>
        /// True once a quick share was pushed over an existing connection; a later disconnect turns
        /// it into QSInitiated so the item is shared again after reconnecting.
        /// </summary>
        private bool QSAttempted = false;
        // thread for issuing DMR commands
        private System.ComponentModel.BackgroundWorker dmrWorker;

        /// <summary>
        /// Item most recently chosen for playback; DMRStartRequest plays it and ViewOnNavigatedTo
        /// replays it for a pending quick share.
        /// </summary>
        private MediaItemBase nowPlaying = null;
        /// <summary>
        /// False between ViewOnNavigatedFrom and the next ViewOnNavigatedTo; a share-complete event
        /// reloads the recents only while it is true.
        /// </summary>
        private bool pageActive = true;


        /// <summary>
        /// Retry timer started when the recent-items database has nothing to return yet.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer reload;

        /// <summary>
        /// Library built by QuickShare to go with nowPlaying; DMRStartRequest hands it to the
        /// sharing status and Dispose releases it.
        /// </summary>
        private MediaLibraryBase nowPlayingLib = null;
        /// <summary>
        /// Recent items as last read from the database; null until the first successful load.
        /// </summary>
        private MixedMediaLibrary recentMedias = null;

        #endregion

        #region Public properties

        /// <summary>
        /// Bound by the page; LoadRecentSharedItems replaces the whole list rather than editing it
        /// in place.
        /// </summary>
        public MixedMediaLibrary RecentMedias
        {
            get { return this.recentMedias; }
        }

        public bool Sharing
        {
            // Read live from the DMR's sharing status on every get; SendSharingUpdate raises the
            // matching change notification.
            get { return mydmr.SharingStatus.Sharing; }
        }

        public bool Waiting
        {
            get { return waiting; }

            set
            {
                waiting = value;
                if (HasPropertyChanged())
                {
                    // The notification is posted to the UI dispatcher, so it arrives after the
                    // setter returns, and only when HasPropertyChanged returns true.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        this.SendPropertyChangedEvent("Waiting");
                    }
                     );
                }
            }
        }

        /// <summary>
        /// Name of the device picture shown as the background;
        /// RandomizePanoramaBackgroundFromPictures reuses the picture with this name on later
        /// redraws so the background stays put.
        /// </summary>
        public string bgImageName { get; set; }
        #endregion

        #region Constructor and event handlers

        /// <summary>
        /// Constructor bails out if parent is not a <c>MainPage</c>.
        /// </summary>
        /// <param name="parent">Must be type <c>MainPage</c></param>
        public PanoramaViewModel(System.Windows.Controls.Page parent)
            : base(parent, null)
        {
            // DMR is a singleton, so every view model shares the same renderer connection and
            // sharing status.
            this.mydmr = DMR.Instance();

            // setup DMR worker thread
            dmrWorker = new System.ComponentModel.BackgroundWorker();
            // No progress or cancellation: a request runs to completion, so QuickShare checks
            // IsBusy and does not start a second push while one is in flight.
            dmrWorker.WorkerReportsProgress = false;
            dmrWorker.WorkerSupportsCancellation = false;
            dmrWorker.DoWork += new DoWorkEventHandler(DMRStartRequest);
            // DoWork runs DMRStartRequest off the UI thread; completion clears Waiting.
            dmrWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DMRComplete);

            // setup the reload timer for when the recent database returns no recent item
            reload = new System.Windows.Threading.DispatcherTimer();
            // LoadRecentSharedItems starts it when the database returns nothing, and
            // ReloadNewSharingImage stops it before retrying, so it gives one retry per second
            // until items load.
            reload.Interval = TimeSpan.FromSeconds(1);
            reload.Tick += new EventHandler(ReloadNewSharingImage);
        }

        private void PanoramaViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the status's Sharing property is forwarded; other status properties
            // are ignored here.
            if (e.PropertyName == "Sharing" && HasPropertyChanged())
            {
                SendSharingUpdate();
            }
        }

        public override void ViewOnNavigatedTo(IDictionary<string, string> args,
                                               NavigationEventArgs e)
        {
            pageActive = true;

            // To set 'QS' but not requested by hidden share complete message from pervious QS playback.
            if (QSInitiated && mydmr.ConnectionState == DMRConnection.StateType.connected
                && e.NavigationMode == NavigationMode.Back && nowPlaying != null)
            {
                // QuickShare receives the item it stored before going to settings, and the flag is
                // cleared so the replay happens once; the base navigation handling is skipped on
                // this path.
                QuickShare(nowPlaying);
                QSInitiated = false;
            }
            else
            {
                base.ViewOnNavigatedTo(args, e);

                if (args != null && args.ContainsKey(PanoramaViewModel.PictureHubToken))
                {
                    // The args indicate that we have a single Xna image landed from the Picture Hub.
                    String xnaImageToken = args[PanoramaViewModel.PictureHubToken];

                    // Remove it from the dicitionary so that it is processed exactly once.
                    args.Remove(PanoramaViewModel.PictureHubToken);

                    // Remembered so that a later return to this page without the token navigates
                    // back rather than showing the panorama.
                    comesFromPictureHub = true;

                    HandlePictureHubEntry(xnaImageToken);
                }
                else
                {
                    if (comesFromPictureHub)
                    {
                        // Cleared before GoBack so the back navigation happens only once per
                        // Picture Hub entry.
                        comesFromPictureHub = false;
                        ParentPage.NavigationService.GoBack();
                    }
                }
            }

            // Subscribes on every arrival, on both branches above; ViewOnNavigatedFrom removes it,
            // which keeps one subscription per visit.
            mydmr.SharingStatus.PropertyChanged += new PropertyChangedEventHandler(PanoramaViewModel_PropertyChanged);
        }

        /// <summary>
        /// Reads the recent list unless a sync is running. On success it stops the retry timer and
        /// replaces recentMedias when the list is empty, when the database returns null, or when
        /// ContainsAllInOrder reports false. It flags the first item as a new share only when it
        /// replaces the list, then redraws. On failure it starts the retry timer.
        /// </summary>
        public void LoadRecentSharedItems()
        {
            if (mydmr.SyncActive)
            {
                // While the DMR sync is active nothing is loaded and no retry is scheduled here; a
                // later PLAYING event or an explicit call loads the list.
                return;
            }

            MediaShareMediaLibrary AccessRecentItem = null;
            bool bSharedItemChanged = false;

            if (recentItemsDatabase.GetRecentItems(out AccessRecentItem))
            {
                reload.Stop();
                if (recentMedias == null || recentMedias.Count <= 0
                    || AccessRecentItem == null || (AccessRecentItem != null && !recentMedias.ContainsAllInOrder(AccessRecentItem)))
                {
                    // Example: on the first load recentMedias is null, so the returned list is
                    // taken and its first item gets IsNewSharing true.
                    recentMedias = (MixedMediaLibrary)AccessRecentItem;
                    bSharedItemChanged = true;
                }

                if (recentMedias != null && recentMedias.Count > 0)
                {
                    // This flag gates the background: RandomizePanoramaBackground uses a recent
                    // photo only when the first item is marked as a new share.
                    recentMedias[0].IsNewSharing = bSharedItemChanged;
                }
                DrawMainPage();
            }
            else
            {
                // Nothing came back yet; the timer calls ReloadNewSharingImage after one second.
                reload.Start();
            }
        }

        private void HandlePictureHubEntry(String pictureXnaToken)
        {
            // An xna image was just delivered from the Picture Hub and we want to 
            // share it to whatever DMR we happen to be connected to at the moment.
            ExternalImage ei = new ExternalImage(pictureXnaToken);
            // The app-wide image library is emptied first, so the playlist holds only the Picture
            // Hub image.
            ImageLibrary imageLibrary = (ImageLibrary)AppUtils.GetAppImageData();
            imageLibrary.Clear();
            imageLibrary.Add(ei);
            imageLibrary.CurrentExternalId = pictureXnaToken; // feedback to UI
            // There's no point in launching the NowPlaying Viewmodel just so
            // that it can send off an empty playlist, so pass 'false'
            TransitionToPlaylistOrShowNotConnected(imageLibrary, false);
        }


        public override void ViewOnNavigatedFrom(NavigationEventArgs e)
        {
            // Stops any pending retry so the database is not polled while the page is away.
            reload.Stop();
            // A new delegate over the same method and instance compares equal, so this removes the
            // subscription added in ViewOnNavigatedTo.
            mydmr.SharingStatus.PropertyChanged -= new PropertyChangedEventHandler(PanoramaViewModel_PropertyChanged);
            base.ViewOnNavigatedFrom(e);
            // Set after the base handler; share-complete events stop reloading recents until the
            // next visit.
            pageActive = false;
        }

        #endregion

        #region Miscellaneous Helper Methods

        /// <summary>
        /// Builds the panorama background brush. With recent items, the first photo among them is
        /// used only when the first recent item is flagged as a new share: its Source if it is an
        /// ImageItem with one, otherwise its large image. If a photo exists but nothing new was
        /// shared, it returns null so DrawMainPage keeps the current background. With no recent
        /// photo, or no recents, a device picture is used. Example: recents [Video, Photo] with the
        /// video flagged gives the photo at 0.55 opacity.
        /// </summary>
        public Brush RandomizePanoramaBackground()
        {
            ImageBrush ibrush = new ImageBrush();

            if (recentMedias != null && recentMedias.Count > 0)
            {
                int index = 0;
                // Loop with an empty body: index stops at the first Photo, or at Count when there
                // is none.
                for (index = 0; (index < recentMedias.Count) && (recentMedias[index].MediaType != MediaItemBase.MediaExtendedType.Photo); index++) ;

                if (index < recentMedias.Count)
                {
                    // The outer else pairs with this if, so an unflagged first item means the
                    // background is left unchanged.
                    if (recentMedias[0].IsNewSharing)
                    if (RecentMedias[index] is ImageItem && ((ImageItem) recentMedias[index]).Source != null)
                     ibrush.ImageSource = ((ImageItem)recentMedias[index]).Source;
                    else
                        ibrush.ImageSource = recentMedias[index].LargeImage.Source;    
                    else
                     return null; // no image to work with
                      }
                else // We have some videos but no Photos
                {
                    RandomizePanoramaBackgroundFromPictures(ibrush);
                }
            }
            else  // We have no videos or photos
            {
                RandomizePanoramaBackgroundFromPictures(ibrush);
            }

            // The brush can come back with no image when the device has no pictures; DrawMainPage
            // then removes the background.
            if (ibrush.ImageSource != null)
            {
                ibrush.Stretch = Stretch.UniformToFill;
                ibrush.Opacity = 0.55;
            }
            return ibrush;
        }

        /// <summary>
        /// Picks a device picture for the brush. It takes the one named bgImageName if a picture
        /// still matches, so the background survives redraws. Otherwise it takes a random picture
        /// and remembers its name. With no pictures the brush gets no image.
        /// </summary>
        public void RandomizePanoramaBackgroundFromPictures(ImageBrush ibrush)
        {
            MediaLibrary library = new MediaLibrary();

            if (library.Pictures.Count == 0)
            {
                ibrush.ImageSource = null; // no pictures
                return;
            }

            int ii;
            for (ii = 0; ii < library.Pictures.Count; ii++)
            {
                if (string.Compare(library.Pictures[ii].Name, bgImageName) == 0)
                {
                    XnaImageItem bgImage = new XnaImageItem(library.Pictures[ii]);
                    ibrush.ImageSource = bgImage.OriginalSource(false);
                    return;
                }
            }

            // A new Random is created on each call; Next(n) returns 0 to n-1, so with 5 pictures
            // the index is 0 to 4.
            Random r = new Random();
            int index = r.Next(library.Pictures.Count);

            XnaImageItem randomImage = new XnaImageItem(library.Pictures[index]);
            ibrush.ImageSource = randomImage.OriginalSource(false);
            bgImageName = library.Pictures[index].Name;
        }

        /// <summary>
        /// Fills the fixed tiles from the recent list. Slots 0 to 2 sit in the first panorama item
        /// and slots 3 to 6 in the second, and each has a play-icon overlay driven by the item's
        /// ShowPlayIcon. The first item turns vertical with two or more recents, and the second
        /// with six or more. With no recents only the placeholder text is shown.
        /// </summary>
        public void DrawMainPage()
        {
            // The brush is computed before the page check, so bgImageName may change even when
            // nothing is drawn.
            ImageBrush ibrush = (ImageBrush)RandomizePanoramaBackground();

            if (mainPage == null || mainPage.DLNA_Panorama == null)
            {
                return;
            }
            // if we have background image
            if (ibrush != null)
            {
                // A null brush leaves the background as it was; a brush without an image removes
                // it.
                mainPage.DLNA_Panorama.Background = (ibrush.ImageSource == null) ? null : ibrush;
            }

            if ((RecentMedias == null) || (RecentMedias.Count <= 0))
            {
                // Empty list: a single horizontal first item, the second item hidden, and the text
                // block in place of the tiles.
                mainPage.PanoramaItem1_.Orientation = Orientation.Horizontal;
                mainPage.PanoramaItem2_.Visibility =
              mainPage.RecentImageListBox.Visibility =
              mainPage.imgVideo.Visibility = Visibility.Collapsed;

                mainPage.Image1.Visibility =
                mainPage.imgVideo1.Visibility =
                mainPage.Image2.Visibility =
                mainPage.imgVideo2.Visibility = Visibility.Collapsed;
                mainPage.RecentImageTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                mainPage.RecentImageListBox.Visibility = Visibility.Visible; mainPage.RecentImageTextBlock.Visibility = Visibility.Collapsed;

                mainPage.Image0.DataContext = RecentMedias[0];
                mainPage.imgVideo.DataContext = RecentMedias[0];
                // The first tile's play icon is hidden while sharing; SendSharingUpdate applies
                // the same rule when the sharing status changes.
                mainPage.imgVideo.Visibility = (RecentMedias[0].ShowPlayIcon && (DMR.instance.SharingStatus.State == DMRSharingStatus.ShareState.NotSharing)) ? Visibility.Visible : Visibility.Collapsed;
                // Also posts the Sharing notification so bindings pick up the current state.
                SendSharingUpdate();
                // now, cascade it
                if (RecentMedias.Count > 1 && RecentMedias[1] != null)
                {
                    // Example: with 4 recents the first item is vertical with tiles 0 to 2, and
                    // the second item is shown with tile 3, staying horizontal because there is no
                    // sixth item.
                    mainPage.PanoramaItem1_.Orientation = Orientation.Vertical;

                    mainPage.Image1.DataContext = mainPage.imgVideo1.DataContext = RecentMedias[1];
                    mainPage.Image1.Visibility = Visibility.Visible;
                    mainPage.imgVideo1.Visibility = RecentMedias[1].ShowPlayIcon ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    mainPage.PanoramaItem1_.Orientation = Orientation.Horizontal;
                    mainPage.PanoramaItem2_.Visibility =
                    mainPage.Image1.Visibility =
                    mainPage.imgVideo1.Visibility = Visibility.Collapsed;
                }

                if (RecentMedias.Count > 2 && RecentMedias[2] != null)
                {
                    mainPage.Image2.DataContext = mainPage.imgVideo2.DataContext = RecentMedias[2];
                    mainPage.Image2.Visibility = Visibility.Visible;
                    mainPage.imgVideo2.Visibility = RecentMedias[2].ShowPlayIcon ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    mainPage.Image2.Visibility =
                    mainPage.imgVideo2.Visibility = Visibility.Collapsed;
                }


                // second panorama

                if (RecentMedias.Count > 3 && RecentMedias[3] != null)
                {
                    // The second panorama item becomes visible only when a fourth recent exists.
                    mainPage.PanoramaItem2_.Visibility =
                    mainPage.Image3.Visibility = Visibility.Visible;

                    mainPage.Image3.DataContext = mainPage.imgVideo3.DataContext = RecentMedias[3];
                    mainPage.imgVideo3.Visibility = RecentMedias[3].ShowPlayIcon ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    mainPage.PanoramaItem2_.Visibility =
                    mainPage.Image3.Visibility =
                    mainPage.imgVideo3.Visibility = Visibility.Collapsed;
                }

                if (RecentMedias.Count > 4 && RecentMedias[4] != null)
                {
                    mainPage.Image4.DataContext = mainPage.imgVideo4.DataContext = RecentMedias[4];
                    mainPage.Image4.Visibility = Visibility.Visible;
                    mainPage.imgVideo4.Visibility = RecentMedias[4].ShowPlayIcon ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {

                    mainPage.Image4.Visibility =
                    mainPage.imgVideo4.Visibility = Visibility.Collapsed;
                }

                if (RecentMedias.Count > 5 && RecentMedias[5] != null)
                {
                    // Vertical only when a sixth item is there to stack below slots 3 and 4.
                    mainPage.PanoramaItem2_.Orientation = Orientation.Vertical;
                    mainPage.Image5.DataContext = mainPage.imgVideo5.DataContext = RecentMedias[5];
                    mainPage.Image5.Visibility = Visibility.Visible;
                    mainPage.imgVideo5.Visibility = RecentMedias[5].ShowPlayIcon ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    mainPage.PanoramaItem2_.Orientation = Orientation.Horizontal;

                    mainPage.Image5.Visibility =
                    mainPage.imgVideo5.Visibility = Visibility.Collapsed;
                }
                if (RecentMedias.Count > 6 && RecentMedias[6] != null)
                {
                    mainPage.Image6.DataContext = mainPage.imgVideo6.DataContext = RecentMedias[6];
                    mainPage.Image6.Visibility = Visibility.Visible;
                    mainPage.imgVideo6.Visibility = RecentMedias[6].ShowPlayIcon ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {

                    mainPage.Image6.Visibility =
                    mainPage.imgVideo6.Visibility = Visibility.Collapsed;
                }
            }
        }

        public override void TransitionToPlaylistOrShowNotConnected2(Type type, bool b = false)
        {
            // Shows the system tray before the base class navigates away; other parent page types
            // go straight to the base call.
            if (ParentPage is MainPage)
            {
                ((MainPage)ParentPage).ShowSystemTrayForNavigationAway();
            }
            base.TransitionToPlaylistOrShowNotConnected2(type, b);
        }

        /// <summary>
        /// Navigates to now playing only after something has been shared successfully. When nothing
        /// was shared or requested, it only resets the state. When a request is pending but none
        /// has succeeded, it does nothing.
        /// </summary>
        public override void LaunchNowPlaying()
        {
            if (DMR.instance.SharingStatus.LastSuccessfullyShared != null)
            {
                if (ParentPage is MainPage)
                {
                    ((MainPage)ParentPage).ShowSystemTrayForNavigationAway();
                }
                base.LaunchNowPlaying();
            }
            else if (DMR.instance.SharingStatus.LastSuccessfullyShared == null
                    && DMR.instance.SharingStatus.LastRequestedItem == null)
            {
                // This is to force showing NVD by making it NotSharing state before showing NVD.
                DMR.instance.SharingStatus.State = DMRSharingStatus.ShareState.NotSharing;
            }
        }

        /// <summary>
        /// Turns a tap on a recent tile into a playlist. Images and music get a library rebuilt
        /// from every recent item of that class, and video gets a one-item library. Expects
        /// recentMedias to hold at least one item, since the first item is compared before anything
        /// else.
        /// </summary>
        public void RecentItemSelected(MediaItemBase tapped)
        {
            // While sharing, tapping the recent shared item again goes to the now playing screen
            if (recentMedias[0].MediaId == tapped.MediaId && mydmr.SharingStatus.Sharing)
            {
                LaunchNowPlaying();
                return;
            }

            switch (tapped.Class)
            {
                case MediaItemBase.ClassType.Image:

                    // The shared app image library is refilled, so any earlier content is replaced
                    // by the recent images.
                    XnaImageLibrary ixnaMediaLibrary = (XnaImageLibrary)AppUtils.GetAppMedia2Data();
                    LoadFavoriteImages(ixnaMediaLibrary);
                    // CurrentMedia picks the tapped item by MediaId within the rebuilt list.
                    ixnaMediaLibrary.CurrentMedia = tapped.MediaId;
                    nowPlaying = tapped;    // initial value for nowPlaying
                    mydmr.SharingStatus.LastNowPlayingLibrary = ixnaMediaLibrary;
                    TransitionToPlaylistOrShowNotConnected2(typeof(XnaImageLibrary));
                    break;

                case MediaItemBase.ClassType.Video:
                    VideoLibraryFast ivfMediaLibrary = new VideoLibraryFast();
                    ivfMediaLibrary.Add(tapped);
                    ivfMediaLibrary.CurrentMedia = tapped.MediaId;
                    nowPlaying = tapped;
                    AppUtils.SetVideoItemData((VideoItem)tapped);
                    // Video uses the library-based transition directly, while images and music
                    // store their library on the sharing status and use the typed transition.
                    TransitionToPlaylistOrShowNotConnected(ivfMediaLibrary);
                    break;

                case MediaItemBase.ClassType.Music:
                    XnaMusicLibrary imlMediaLibrary = new XnaMusicLibrary(MediaLibraryBase.LibType.Music);
                    LoadRecentMusic(imlMediaLibrary);        // make XnaMusicLibrary
                    imlMediaLibrary.CurrentMedia = tapped.MediaId;
                    // Linear search by MediaId; if the tapped item is not in the rebuilt list,
                    // this loop leaves SelectedItem unset.
                    for (int i = 0; i < imlMediaLibrary.Count; i++)
                    {
                        if (imlMediaLibrary[i].MediaId == tapped.MediaId)
                        {
                            imlMediaLibrary.SelectedItem = (XnaMusicItem)imlMediaLibrary[i];
                            break;
                        }
                    }
                    nowPlaying = tapped;    // initial value for nowPlaying

                    // In case the same music is selected again, the current track is updated through the global music library.
                    XnaMusicLibrary globalMusicLibrary = (XnaMusicLibrary)Application.Current.Resources["Music2Data"];
                    globalMusicLibrary.SelectedItem = null;
                    mydmr.SharingStatus.LastNowPlayingLibrary = imlMediaLibrary;
                    TransitionToPlaylistOrShowNotConnected2(typeof(XnaMusicLibrary));
                    break;

                default:
                    // Any other class only raises a debug message; nothing is shared.
                    DlnaApplication.Utils.DebugUtils.DebugMessageBox("Not supported");
                    break;
            }
        }

        public void BounceRecents()
        {
            // Delegates to the database's Bounce; the view model keeps no state of its own for it.
            this.recentItemsDatabase.Bounce();
        }

        // Fill in the favorites for an image library.
        private void LoadFavoriteImages(MediaLibraryBase lib)
        {
            // Clears lib, then copies each recent image in order into a new XnaImageItem built
            // from its large image, carrying over id, aspect ratio, rotation and stream. Example:
            // recents [Image A, Video B, Image C] give [A, C].
            lib.Clear();
            for (int a = 0; a < recentMedias.Count; a++)
            {
                if (recentMedias[a].Class == MediaItemBase.ClassType.Image)
                {
                    XnaImageItem ii = new XnaImageItem(recentMedias[a].LargeImage.Source);
                    ii.MediaId = recentMedias[a].MediaId;
                    ii.AspectRatio = recentMedias[a].AspectRatio;
                    ii.RotationAngle = recentMedias[a].RotationAngle;
                    ii.ImageStream = recentMedias[a].ImageStream;
                    lib.Add(ii);
                }
            }
        }

        // Fill in the recent music for a music library.
        private void LoadRecentMusic(MediaLibraryBase lib)
        {
            // Clears lib and appends one XnaMusicItem per recent music item, in recent order.
            lib.Clear();
            for (int a = 0; a < recentMedias.Count; a++)
            {
                if (recentMedias[a].Class == MediaItemBase.ClassType.Music)
                {
                    ((MusicItem)recentMedias[a]).GetMyMetaInfo();
                    XnaMusicItem mi = new XnaMusicItem(recentMedias[a].MediaId);
                    mi.Album = ((MusicItem)recentMedias[a]).Album;
                    mi.Artist = ((MusicItem)recentMedias[a]).Artist;
                    mi.Length = ((MusicItem)recentMedias[a]).Length;
                    mi.Title = ((MusicItem)recentMedias[a]).Title;
                    lib.Add(mi);
                }
            }
        }

        public void QuickShare(MediaItemBase clicked)
        {
            // True when a renderer is connected; this decides between pushing now and keeping the
            // item until a connection exists.
            bool wasSharing = mydmr.CheckConnectionState();

            // Posted to the UI dispatcher, so it runs after QuickShare returns.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // Go to the now playing screen directly when quick sharing
                AppUtils.SetAllowSharing(true);
            }
            );

            switch (clicked.Class)
            {
                case MediaItemBase.ClassType.Image:
                    nowPlaying = clicked;
                    XnaImageItem quickShare = new XnaImageItem(clicked.LargeImage.Source);
                    quickShare.MediaId = clicked.MediaId;
                    // While a previous push is still running, a connected quick share does not
                    // push; only nowPlaying changes.
                    if (dmrWorker.IsBusy == false)
                    {
                        if (wasSharing)
                        {
                            QSAttempted = true;
                            // When already sharing, just push the image using a new library.
                            nowPlayingLib = new XnaImageLibrary(MediaLibraryBase.LibType.History);
                            LoadFavoriteImages(nowPlayingLib);
                            nowPlayingLib.CurrentMedia = quickShare.MediaId;
                            // nowPlaying becomes the copy built here, so its MediaId matches the
                            // library's CurrentMedia.
                            nowPlaying = quickShare;    // initial value for nowPlaying
                            // DMRStartRequest plays nowPlaying with nowPlayingLib on the worker
                            // thread.
                            dmrWorker.RunWorkerAsync();
                        }
                    }
                    // Not connected: the library and item are kept, QSInitiated is set and the
                    // user goes to settings. ViewOnNavigatedTo calls QuickShare again on the Back
                    // navigation once connected.
                    if (!wasSharing)
                    {
                        nowPlayingLib = new XnaImageLibrary(MediaLibraryBase.LibType.History);
                        LoadFavoriteImages(nowPlayingLib);
                        nowPlayingLib.CurrentMedia = quickShare.MediaId;
                        nowPlaying = quickShare;    // initial value for nowPlaying
                        QSInitiated = true;     // no sharing so we try to make connection.
                        ((MainPage)ParentPage).NavigateTo(AppUtils.SettingsUri);
                    }
                    break;

                case MediaItemBase.ClassType.Video:
                    nowPlaying = clicked;
                    VideoItem quickShareVideo = clicked as VideoItem;
                    if (dmrWorker.IsBusy == false)
                    {
                        if (wasSharing)
                        {
                            QSAttempted = true;
                            if (nowPlaying != null)
                            {
                                // nowPlaying was just set to clicked, so this hides the border of
                                // the tapped item.
                                nowPlaying.IsBorderVisible = false;
                            }
                            nowPlayingLib = new VideoLibraryFast();
                            nowPlayingLib.Add(clicked);
                            AppUtils.SetVideoItemData(quickShareVideo);
                            dmrWorker.RunWorkerAsync();
                        }
                    }
                    if (!wasSharing)
                    {
                        nowPlayingLib = new VideoLibraryFast();
                        nowPlayingLib.Add(clicked);
                        AppUtils.SetVideoItemData(quickShareVideo);
                        QSInitiated = true;     // no sharing so we try to make connection.
                        ((MainPage)ParentPage).NavigateTo(AppUtils.SettingsUri);
                    }
                    break;

                case MediaItemBase.ClassType.ExternalImage:
                // External images and any other class are not quick-shared.
                default:
                    DlnaApplication.Utils.DebugUtils.DebugMessageBox("Not supported");
                    break;
            }
        }
        #endregion

        #region DMR Request Stuff

        /// <summary>
        /// Runs on the worker thread. It resets the renderer playlist for the item's media type
        /// with auto-advance off, so only the chosen item plays, then records the library on the
        /// sharing status and plays the item.
        /// </summary>
        private void DMRStartRequest(object sender, DoWorkEventArgs e)
        {
            // These three exception types end the request quietly; the worker still completes and
            // DMRComplete clears Waiting.
            try
            {
                mydmr.Playlist.Reset(nowPlaying.MediaType);
                mydmr.Playlist.ToggleAutoAdvance(false);
                if (nowPlaying != null && nowPlayingLib != null)
                {
                    mydmr.SharingStatus.LastNowPlayingLibrary = nowPlayingLib;
                    mydmr.Playlist.Play(nowPlaying);
                }
            }
            catch (NullReferenceException)
            {
            }
            catch (COMException)
            {
            }
            catch (DMRConnectionException)
            {
            }
        }

        private void DMRComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs when the worker ends, whether or not the play request succeeded.
            Waiting = false;
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Refreshes the first tile's play icon, visible only when not sharing and the first item
        /// wants one, and posts a Sharing change to the UI dispatcher. Does nothing before the
        /// recents load or when HasPropertyChanged is false.
        /// </summary>
        private void SendSharingUpdate()
        {
            if (HasPropertyChanged() && recentMedias != null)
            {
                mainPage.imgVideo.Visibility =
                    (Sharing == false && recentMedias.Count > 0 && (RecentMedias[0].ShowPlayIcon == true))
                        ? Visibility.Visible : Visibility.Collapsed;

                Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        this.SendPropertyChangedEvent("Sharing");
                    }
                );
            }
        }

        /// <summary>
        /// Handles renderer events that HandleZuneConnect does not consume. State changes refresh
        /// the sharing indicator, and PLAYING also reloads the recents while the page is active. A
        /// disconnect may show a failure dialog and mark a pushed quick share to be retried.
        /// </summary>
        protected override void DMREventHandler(DMREvent dmrEvent, PropertyChangedEventArgs args)
        {
            if (HandleZuneConnect(dmrEvent, args) == false)
            {
                if (args.PropertyName == "DMRState")
                {
                    // For DMRState events the data carries a RenderState value as a uint.
                    uint eventType = (uint)dmrEvent.Data;

                    switch (eventType)
                    {
                        case (uint)RenderState.STOPPED:
                            SendSharingUpdate();
                            break;

                        case (uint)RenderState.PLAYING: // Share Complete
                            if (pageActive)
                            {
                                // The finished share is now in the database, so the recent list is
                                // reloaded while the page is showing.
                                LoadRecentSharedItems();
                            }
                            SendSharingUpdate();
                            break;

                        case (uint)RenderState.TRANSITIONING:
                            // Transitioning and paused need no update here.
                            break;

                        case (uint)RenderState.PAUSED:
                            break;
                    }
                }
                else if (args.PropertyName == "DMRMediaError")
                {
                    uint eventType = (uint)dmrEvent.Data;
                }
                else if (args.PropertyName == "DMRConnection")
                {
                    DMRConnection eventType = (DMRConnection)dmrEvent.Data;

                    if (eventType.State == DMRConnection.StateType.disconnected)
                    {
                        SendSharingUpdate();

                        // The dialog appears only if a share was in progress and the app is in the
                        // foreground.
                        if (DMR.instance.SharingStatus.State == DMRSharingStatus.ShareState.Sharing
                            && InForeground)
                        {
                            MainPage.Show(AppResources.NwwpDLNAConnectionFailedText, AppResources.NwwpDLNAConnectToAnotherDeviceText, AppResources.NwwpDLNAOkButtonText, AppResources.NwwpDLNASetupButtonText, 115, 475, 23);
                        }
                        // A quick share pushed over the lost connection is marked pending again,
                        // so returning from settings while connected replays nowPlaying.
                        if (QSAttempted)
                        {
                            QSInitiated = true;
                            QSAttempted = false;
                        }
                    }
                }
            }
        }

        #endregion

        public void ReloadNewSharingImage(object sender, EventArgs args)
        {
            // Stopped first so that a failed load starts a fresh one-second wait instead of
            // ticking again.
            reload.Stop();
            LoadRecentSharedItems();
        }

        #region unused libmediacom messages

        /// <summary>
        /// Queries the media-sharing interface: whether the current network is allowed for the
        /// local server, the connected Wi-Fi name and MAC, whether the server is running, the
        /// allowed network list and the DMR's server list. A COMException from the list queries is
        /// caught.
        /// </summary>
        public void test_start()
        {
            bool networkAllowed = true;
            int retCode = MediaComBridge.mediaShareInterface.LocalServerIsCurrentNetworkAllowed(out networkAllowed);

            string staWifiSsid;
            string staWifiMac;
            retCode = MediaComBridge.mediaShareInterface.GetConnectedWifiEx(out staWifiSsid, out staWifiMac);

            bool running;
            retCode = MediaComBridge.mediaShareInterface.LocalServerGetStatus(out running);

            try
            {

                uint count;
                string allowedWifiNames;
                retCode = MediaComBridge.mediaShareInterface.LocalServerGetAllowedNetworkList(out count, out allowedWifiNames);
                string[] sPartial = MediaComConverters.CleanNames(allowedWifiNames, false);

                ObservableCollection<ServerItem> list = (ObservableCollection<ServerItem>)mydmr.GetServerList();
            }
            catch (COMException)
            {
            }
        }

        /// <summary>
        /// Stops the local server, then clears the DMR's server list and removes allowed networks
        /// by index 0 to count minus 1. Each stage catches COMException on its own, so a failed
        /// stop does not prevent the clean-up.
        /// </summary>
        public void test_stop()
        {
            int retCode;

            try
            {
                retCode = MediaComBridge.mediaShareInterface.LocalServerStop();
            }
            catch (COMException)
            {
            }

            try
            {
                mydmr.SetServerList(null);
                // remove the prevously allowed Wifi network.
                uint count;
                string allowedWifiNames;
                retCode = MediaComBridge.mediaShareInterface.LocalServerGetAllowedNetworkList(out count, out allowedWifiNames);
                string[] AllowedNetworkList = DlnaApplication.Utils.MediaComConverters.CleanNames(allowedWifiNames, false);
                for (int i = 0; i < count; i++)
                {
                    retCode = MediaComBridge.mediaShareInterface.LocalServerRemoveAllowedNetwork((uint)i);
                }
            }
            catch (COMException)
            {
            }
        }

        public void test_search()
        {
            // Registers this view model as the IMSDDiscoveryUpdateCallback for server updates; the
            // callback members below do nothing.
            MediaComBridge.mediaShareInterface.RegisterForServerUpdate(this);
        }

        /// <summary>
        /// Selects a media server by a fixed device UDN, reads its search and sort capabilities and
        /// browses the root object "0"; with BROWSE fixed at 1, the browse branch is the one taken.
        /// </summary>
        public static void test_connect()
        {
            String _deviceUDN = "uuid:2d3d4f12-6a51-4861-b3ae-00b48c19b092";

            try
            {
                MediaComBridge.mediaShareInterface.SetSelectedDMS(_deviceUDN);

                string info;
                MediaComBridge.mediaShareInterface.RemoteDMSGetSearchCapabilities(out info);
                string info2;
                MediaComBridge.mediaShareInterface.RemoteDMSGetSortCapabilities(out info2);
                const string _remote_object_id = "0";
                const int BROWSE = 1;
                if (BROWSE == 1)
                {
                    string _browse_flag = "BrowseDirectChildren";
                    string _filter = "";
                    uint _starting_index = 0;
                    // In UPnP ContentDirectory Browse, a requested count of 0 asks for all direct
                    // children.
                    uint _requested_count = 0;
                    string _sort_criteria = "";
                    string result;
                    uint numberReturned;
                    uint totalMatches;
                    uint updateId;
                    MediaComBridge.mediaShareInterface.RemoteDMSBrowse(_remote_object_id, _browse_flag, _filter,
                                                         _starting_index, _requested_count, _sort_criteria,
                                                         out result, out numberReturned, out totalMatches, out updateId);
                }
                else
                {
                    const string object_id = "0";
                    uint childCount;
                    string dirtyFlag;
                    string id;
                    string parentID;
                    string restricted;
                    string title;
                    string objectClass;

                    MediaComBridge.mediaShareInterface.GetRemoteObjectInfo(object_id, out childCount, out dirtyFlag, out id, out parentID, out restricted, out title, out objectClass);

                    const string object_id2 = "0";
                    string author;
                    string genre;
                    string description;
                    MediaComBridge.mediaShareInterface.GetRemoteAdditionalObjectInfo(object_id2, out author, out genre, out description);
                }

            }
            catch (COMException)
            {
            }
        }

        // no-op
        public void DeviceAdded(string deviceUDN, string friendlyName)
        {
        }

        public void DeviceRemoved(string deviceUDN)
        {
        }

        public void SearchTerminated()
        {
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Managed clean-up only: releases the quick-share library if it is either of the two
        /// disposable library types, then the recent-items database, and stops the retry timer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                XnaImageLibrary a = nowPlayingLib as XnaImageLibrary;
                if (a != null)
                {
                    a.Dispose();
                }
                else
                {
                    VideoLibraryFast b = nowPlayingLib as VideoLibraryFast;
                    if (b != null)
                    {
                        b.Dispose();
                    }
                }
                recentItemsDatabase.Dispose();
                reload.Stop();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed because Dispose(true) has already done the clean-up.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
