using System;
using System.ComponentModel;
using System.Windows.Controls;

using DlnaApplication.Model;
using DlnaApplication.Utils;
using System.Collections.Generic;
using System.Windows.Navigation;
using System.Windows;

namespace DlnaApplication.ViewModel.Classes
{
    /// <summary>
    /// Serves as the base class for view models. According to MVVM, there should be a one-to-one mapping from
    /// each view to its view model (i.e. PlaylistView should have a PlaylistViewModel.)
    /// </summary>
    public abstract class PageViewModel : DlnaApplication.ViewModel.Interfaces.IPageViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Message carried by every playback hook below that a derived view model does not
        /// override.
        /// </summary>
        private const string kNotImplementedString = "Not implemented for this page";

        /// <summary>
        /// Null is allowed; while it is null, TransitionState does nothing at all, not even update
        /// the state field.
        /// </summary>
        private IGUIStateListener stateListener;

        /// <summary>
        /// The parent page that contains this view model.
        /// </summary>
        protected Page parentPage;

        /// <summary>
        /// The current state of this page. This should be one of the deriving classes' private enum types.
        /// </summary>
        protected object state;

        /// <summary>
        /// Shared DMR instance. The constructor subscribes to its event, so this view model stays
        /// reachable from it and keeps getting DMR events until the handler is removed in
        /// CleanReferences or on back navigation.
        /// </summary>
        protected DMR mydmr;

        /// <summary>
        /// Static, so shared by every page view model. Each transition sets one of these two flags
        /// and neither code path clears the other.
        /// </summary>
        public static bool sharingInitiatedWithNoConnection = false;
        public static bool sharingInitiatedWithConnection = false;

        /// <summary>
        /// Event that is raised when one of the bindable properties changes and the UI needs to listen
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The GUI state listener is a class that can receive transition-to and transition-from messages for a particular
        /// page state. For example, PlaylistView will have its own GUIStateListener impl. that puts up and takes down
        /// a progress indicator in its toolkit.
        /// </summary>
        public IGUIStateListener StateListener
        {
            get { return stateListener; }
            set { this.stateListener = value; }
        }

        /// <summary>
        /// Retrieves the current state of the view model.
        /// </summary>
        public object State { get { return state; } }
        /// <summary>
        /// Gets the parent page.
        /// </summary>
        /// <value>The parent page.</value>
        public Page ParentPage { get { return this.parentPage; } set { this.parentPage = value; } }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is in foreground.
        /// </summary>
        /// <value><c>true</c> if in foreground; otherwise, <c>false</c>.</value>
        public bool InForeground { get; set; }

        /// <summary>
        /// Creates a new PageViewModel.
        /// </summary>
        /// <param name="guiControl">A GUIStateListener implementation that listens for GUI state changes.</param>
        /// <see cref="IGUIStateListener"/>
        public PageViewModel(Page parent, IGUIStateListener guiControl = null)
        {
            // Every instance adds its own handler here. This must be balanced by a removal, or
            // events keep reaching view models whose page is gone.
            mydmr = DMR.Instance();
            parentPage = parent;
            this.stateListener = guiControl;
            mydmr.EventHandler += DMREventHandler;
        }

        /// <summary>
        /// Can be called after a back navigation has already unsubscribed, because removing a
        /// handler that is not attached is a no-op.
        /// </summary>
        public virtual void CleanReferences()
        {
            parentPage = null;
            if (mydmr != null)
            {
                mydmr.EventHandler -= DMREventHandler;
            }
            stateListener = null;
        }

        /// <summary>
        /// The base reaction covers only sync-state changes. Overrides should still call
        /// HandleZuneConnect first so that a sync start always leaves the page.
        /// </summary>
        protected virtual void DMREventHandler(DMREvent dmrEvent, PropertyChangedEventArgs args)
        {
            HandleZuneConnect(dmrEvent, args);
        }

        /// <summary>
        /// Returns true only when it navigated to the Zune page, so callers can skip their own
        /// handling of the same event. It acts only on "SyncState".
        /// </summary>
        protected bool HandleZuneConnect(DMREvent dmrEvent, PropertyChangedEventArgs args)
        {
            bool changed = false;
            if (args.PropertyName == "SyncState")
            {
                if (mydmr != null && mydmr.SyncActive && parentPage != null)
                {
                    changed = true;

                    // The flag is set before navigating. It is cleared again below once sync is no
                    // longer active.
                    DMR.instance.DontShareLogo = true;

                    if (DMR.instance.Playlist.CurrentMediaType == MediaSharing.MediaType.Music && DMR.instance.SharingStatus.State != DMRSharingStatus.ShareState.NotSharing)
                    {
                        // Set only while music is being shared, so the playlist ignores the stop
                        // event that follows the navigation.
                        DMR.instance.Playlist.IgnoreStopEvent = true;
                    }
                    // Needs an attached page. The condition above excludes a page that was dropped
                    // on back navigation.
                    parentPage.NavigationService.Navigate(new System.Uri("/Zune.xaml", UriKind.RelativeOrAbsolute));
                }
                if (!mydmr.SyncActive && DMR.instance.DontShareLogo)
                {
                    DMR.instance.DontShareLogo = false;
                }
            }

            return changed;
        }

        /// <summary>
        /// True when at least one listener is attached. Callers use it to skip building or
        /// dispatching a notification nobody receives.
        /// </summary>
        protected bool HasPropertyChanged()
        {
            return PropertyChanged != null;
        }

        protected void SendPropertyChangedEvent(string property)
        {
            // The event is raised on the calling thread. Callers off the UI thread marshal through
            // the dispatcher first.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        protected bool IsDispatcherThread()
        {
            // A detached page (parentPage null) counts as not being on the dispatcher thread.
            return (parentPage != null && parentPage.Dispatcher != null && parentPage.Dispatcher.CheckAccess());
        }

        /// <summary>
        /// Transitions to a new playlist.
        /// </summary>
        /// <param name="newPlaylistItem">the new playlist to display.</param>
        public void TransitionToPlaylist(MediaShareMediaItem newPlaylistItem)
        {
            // The result of the inner transition is dropped. When there is no connection this
            // overload neither navigates nor shows settings.
            MediaShareMediaLibrary newPlaylist = MediaLibraryFactory.CreateLibraryByClass(newPlaylistItem.Class);

            TransitionToPlaylist(newPlaylist, false);
        }

        public void ShowImageSlideShow(uint albumId)
        {
            // This is the app-wide image library. It is cleared first so only the album's
            // slideshow items are handed to the transition.
            var library = (ImageLibrary)AppUtils.GetAppImageData();
            library.Clear();
            library.LoadAlbumSlideShow(albumId);
            TransitionToPlaylistOrShowNotConnected(library);
        }

        public void TransitionToPlaylistOrShowNotConnected(MediaShareMediaLibrary newPlaylist, bool isAlbum = false)
        {
            // A false result means no connection. The intended sharing page is stored in
            // application resources and settings is opened instead.
            if (!TransitionToPlaylist(newPlaylist, false))
            {
                // Remove before Add, because adding a key that already exists to a
                // ResourceDictionary throws.
                if (Application.Current.Resources.Contains(AppUtils.SharingTargetProperty))
                {
                    Application.Current.Resources.Remove(AppUtils.SharingTargetProperty);
                }
                Application.Current.Resources.Add(AppUtils.SharingTargetProperty, GetMediaClassUri(newPlaylist.MediaClass, isAlbum));
                sharingInitiatedWithNoConnection = true;
                ParentPage.NavigationService.Navigate(AppUtils.SettingsUri);
            }
            else
            {
                sharingInitiatedWithConnection = true;
            }
        }

        /// <summary>
        /// Type-based variant. It accepts only XnaImageLibrary and XnaMusicLibrary; any other type
        /// throws from GetMediaClassUri2 before anything is stored.
        /// </summary>
        public virtual void TransitionToPlaylistOrShowNotConnected2(Type type, bool isAlbum = false)
        {
            if (!TransitionToPlaylist2(type, false))
            {
                if (Application.Current.Resources.Contains(AppUtils.SharingTargetProperty))
                {
                    Application.Current.Resources.Remove(AppUtils.SharingTargetProperty);
                }
                Application.Current.Resources.Add(AppUtils.SharingTargetProperty, GetMediaClassUri2(type, isAlbum));
                sharingInitiatedWithNoConnection = true;
                ParentPage.NavigationService.Navigate(AppUtils.SettingsUri);
            }
            else
            {
                sharingInitiatedWithConnection = true;
            }
        }

        public static void ShowNotConnected()
        {
            MessageBox.Show("MISSING TEXT \"NOT CONNECTED\"");
        }

        /// <summary>
        /// Acts only while the state is Sharing. It opens the screen matching the last successfully
        /// shared item; other media types do nothing.
        /// </summary>
        public virtual void LaunchNowPlaying()
        {
            if (DMR.instance.SharingStatus.State == DMRSharingStatus.ShareState.Sharing)
            {
                MediaItemBase item = DMR.instance.SharingStatus.LastSuccessfullyShared;
                if (item != null)
                {

                    switch (item.MediaType)
                    {
                        case MediaItemBase.MediaExtendedType.Video:
                            {
                                // The now-playing flag is set before each navigation so the target
                                // screen opens in its now-playing mode.
                                AppUtils.SetOpenNowPlaying(true);
                                ParentPage.NavigationService.Navigate(new Uri("/VideoSharingScreen.xaml", UriKind.RelativeOrAbsolute));
                            }
                            break;
                        case MediaItemBase.MediaExtendedType.Photo:
                            {
                                AppUtils.SetOpenNowPlaying(true); ParentPage.NavigationService.Navigate(new Uri("/SharePicture.xaml", UriKind.RelativeOrAbsolute));
                            }
                            break;
                        case MediaItemBase.MediaExtendedType.Music:
                            {
                                AppUtils.SetOpenNowPlaying(true);
                                ParentPage.NavigationService.Navigate(new Uri("/MusicSharingScreen.xaml", UriKind.RelativeOrAbsolute));
                            }
                            break;
                        default:
                            break;
                    }


                }
                // The user is part-way through sharing an item, and has gone back to the dlna application (e.g. from the news hub).
                // In this case, we can just reset the playback state and continue (The TransitionToState for Playlist assumes
                // that you want to restart the playback process.)
                else if (DMR.instance.SharingStatus.LastSuccessfullyShared == null &&
                         DMR.instance.SharingStatus.LastRequestedItem == null)
                {
                    DMR.instance.SharingStatus.State = DMRSharingStatus.ShareState.NotSharing;
                }
            }
        }

        /// <summary>
        /// isAlbum matters only for Image, where it picks the album page. ExternalImage always maps
        /// to the picture sharing page.
        /// </summary>
        private static Uri GetMediaClassUri(MediaItemBase.ClassType mediaType, bool isAlbum)
        {
            Uri mediaClassPage = null;

            switch (mediaType)
            {
                case MediaItemBase.ClassType.Image:
                    // If the class is an image, then the media shared is based off the an album (used to know if back goes to albums)
                    if (isAlbum)
                    {
                        mediaClassPage = AppUtils.AlbumPicturesUri;
                    }
                    else
                    {
                        mediaClassPage = AppUtils.PictureSharingUri;
                    }
                    break;

                case MediaItemBase.ClassType.ExternalImage:
                    mediaClassPage = AppUtils.PictureSharingUri;
                    break;

                case MediaItemBase.ClassType.Video:
                    mediaClassPage = AppUtils.VideoSharingUri;
                    break;

                case MediaItemBase.ClassType.Music:
                    mediaClassPage = AppUtils.MusicSharingUri;
                    break;

                default:
                    // Should never get into this type.
                    throw new NotImplementedException("Playing of Media class" + mediaType + " is not supported");
            }
            return mediaClassPage;
        }

        /// <summary>
        /// Video has no mapping here, so a video library type throws.
        /// </summary>
        private static Uri GetMediaClassUri2(Type mediaType, bool isAlbum)
        {
            Uri mediaClassPage = null;

            if (mediaType == typeof(XnaImageLibrary))
            {
                // If the class is an image, then the media shared is based off the an album (used to know if back goes to albums)
                if (isAlbum)
                {
                    mediaClassPage = AppUtils.AlbumPicturesUri;
                }
                else
                {
                    mediaClassPage = AppUtils.PictureSharingUri;
                }
            }
            else if (mediaType == typeof(XnaMusicLibrary))
            {
                mediaClassPage = AppUtils.MusicSharingUri;
            }
            else
            {
                // Should never get into this type.
                throw new NotImplementedException("Playing of Media class" + mediaType + " is not supported");
            }
            return mediaClassPage;
        }

        /// <summary>
        /// Order matters. The URI is resolved first, so an unsupported class throws before any
        /// library is changed. The app-wide library is updated before the connection check, so it
        /// holds the new items even when false is returned.
        /// </summary>
        protected bool TransitionToPlaylist(MediaShareMediaLibrary newPlaylist, bool isAlbum)
        {
            MediaShareMediaLibrary currentPlaylist = null;
            Uri uri = null;

            uri = GetMediaClassUri(newPlaylist.MediaClass, isAlbum);

            switch (newPlaylist.MediaClass)
            {
                // The image library is always used. Video and music are used only if their
                // resource exists; otherwise nothing is copied.
                case MediaItemBase.ClassType.Image:
                case MediaItemBase.ClassType.ExternalImage:
                    currentPlaylist = (ImageLibrary)AppUtils.GetAppImageData();
                    break;
                case MediaItemBase.ClassType.Video:
                    if (Application.Current.Resources.Contains("VideoData"))
                    {
                        currentPlaylist = (MediaShareMediaLibrary)Application.Current.Resources["VideoData"];
                    }
                    break;
                case MediaItemBase.ClassType.Music:
                    if (Application.Current.Resources.Contains("MusicData"))
                    {
                        currentPlaylist = (MediaShareMediaLibrary)Application.Current.Resources["MusicData"];
                    }
                    break;
                default:
                    // Should never get into this type.
                    throw new NotImplementedException("Playing of Media class" + newPlaylist.MediaClass + " is not supported");
            }

            // If there is no playlist at all, we should just transition without clearing the playlist.
            if (currentPlaylist != null)
            {
                // Reference comparison. When both are the same instance the copy is skipped, since
                // Clear would empty the source before its items were read back.
                if (newPlaylist != currentPlaylist)
                {
                    currentPlaylist.Clear();
                    foreach (MediaShareMediaItem curMediaItem in newPlaylist)
                    {
                        currentPlaylist.Add(curMediaItem);
                    }
                    currentPlaylist.CurrentMedia = newPlaylist.CurrentMedia;
                }
            }

            // If we do not have a zune connection, do not show sharing
            if (!DMR.Instance().CheckConnectionState()) { return false; }


            // parentPage must still be set. It is nulled on back navigation and by
            // CleanReferences.
            parentPage.NavigationService.Navigate(uri);

            return true;
        }

        /// <summary>
        /// Unlike TransitionToPlaylist, no library is touched here. Callers prepare
        /// LastNowPlayingLibrary themselves before calling.
        /// </summary>
        protected bool TransitionToPlaylist2(Type type, bool isAlbum)
        {
            Uri uri = null;

            uri = GetMediaClassUri2(type, isAlbum);

            // If we do not have a zune connection, do not show sharing
            if (!DMR.Instance().CheckConnectionState()) { return false; }


            parentPage.NavigationService.Navigate(uri);

            return true;
        }

        /// <summary>
        /// Transitions to a new state and notifies the state listener.
        /// </summary>
        /// <param name="newState">the new state.</param>
        protected void TransitionState(object newState)
        {
            // States are compared by their ToString text, so two boxed values of the same enum
            // member count as equal. The from-handler sees the old state; the field changes before
            // the to-handler runs.
            if (stateListener != null && state.ToString() != newState.ToString())
            {
                stateListener.HandleTransitionFromState(state);
                state = newState;
                stateListener.HandleTransitionToState(newState);
            }
        }

        /// <summary>
        /// Called when the view this model is tied to is navigated to.
        /// </summary>
        /// <param name="args">Any arguments given through the navigation query.</param>
        public virtual void ViewOnNavigatedTo(IDictionary<string, string> args, NavigationEventArgs e)
        {
            // Reset only by ViewOnNavigatedFrom. The quick-share retry path in PanoramaViewModel
            // skips this base call.
            InForeground = true;
        }

        /// <summary>
        /// Called when the view this model is tied to is navigated away from.
        /// </summary>
        public virtual void ViewOnNavigatedFrom(NavigationEventArgs e)
        {
            InForeground = false;

            // Only a back navigation unsubscribes and detaches the page. A forward navigation
            // keeps this view model receiving DMR events while it is in the background.
            if (e != null && e.NavigationMode == NavigationMode.Back)
            {
                mydmr.EventHandler -= DMREventHandler;
                parentPage = null;
            }
        }

        /// <summary>
        /// Called when the view this model is associated with has loaded and is visible.
        /// </summary>
        public virtual void ViewLoaded()
        {
            // Every playback hook below throws unless a derived view model overrides it.
            throw new NotImplementedException(kNotImplementedString);
        }

        /// <summary>
        /// Called when the user wants playback to proceed.
        /// </summary>
        public virtual void PlayContent(MediaShareMediaItem media)
        {
            throw new NotImplementedException(kNotImplementedString);
        }

        /// <summary>
        /// Called when the user wants all current playback to stop.
        /// </summary>
        public virtual void StopContent()
        {
            throw new NotImplementedException(kNotImplementedString);
        }

        /// <summary>
        /// Called when the user wants to pause playback.
        /// </summary>
        public virtual void PauseContent()
        {
            throw new NotImplementedException(kNotImplementedString);
        }

        /// <summary>
        /// Called when the active content changes (for example, if a user selects a new track to play from the UI.)
        /// </summary>
        public virtual void NewContentSelected(MediaShareMediaItem media)
        {
            throw new NotImplementedException(kNotImplementedString);
        }

        /// <summary>
        /// Called when the user wants to progress to the next track.
        /// </summary>
        public virtual void NextContent()
        {
            throw new NotImplementedException(kNotImplementedString);
        }

        /// <summary>
        /// Called when the user wants to go to the previous track.
        /// </summary>
        public virtual void PreviousContent()
        {
            throw new NotImplementedException(kNotImplementedString);
        }
    }
}
