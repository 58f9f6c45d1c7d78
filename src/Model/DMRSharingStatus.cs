using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Windows;
using Microsoft.Xna.Framework.Media;
using MediaSharing;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using DlnaApplication.Utils;

namespace DlnaApplication.Model
{
    /// <summary>
    /// Holds the share state of the registered DMR, the last folders and items involved in sharing,
    /// the visible border bookkeeping, and the now-playing data kept in IsolatedStorageSettings
    /// across sessions.
    /// </summary>
    public class DMRSharingStatus : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Possible DMR states
        /// </summary>
        public enum ShareState
        {
            NotSharing,         // No DMR sharing session has been started
            SharingPending,     // Have requested a new sharing session but it has not yet been started
            Sharing             // Sharing session has been started
        };

        private ShareState state;
        private bool sharing;
        private bool waiting;

        // Used to avoid re-entrancy
        private bool clearingBorders = false;
        private bool removeBorders = false;
        private bool clearingFolderBorders = false;
        private bool removeFolderBorders = false;

        /// <summary>
        /// Tells whether a share operation is completed or not. This will be true if a job has finished and 
        /// the DMR is active, even if the waiting property below is still true due to a timeout.
        /// </summary>
        public bool Sharing
        {
            get
            {
                return sharing;
            }
        }

        /// <summary>
        /// Tells whether a share operation is currently being requested. This is necessary since although the 
        /// DMR is ready the job might still be pending. Even if the share operation has failed, this will continue
        /// to be true until the timeout has expired.
        /// </summary>
        public bool Waiting
        {
            get
            {
                return waiting;
            }
            set
            {
                // Setting Waiting directly touches neither State nor Sharing and raises no
                // notification. Bound views only see it after the next State assignment.
                waiting = value;
            }
        }

        /// <summary>
        /// Helper property to tell from UI if any request or an active sharing session is going on
        /// </summary>
        public bool WaitingOrSharing
        {
            get
            {
                return waiting || sharing;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Sets the state for the registered DMR.
        /// If state is changed, this property will notify the UI thread.
        /// </summary>
        public ShareState State
        {
            get
            {
                return state;
            }
            set
            {
                // Sharing and Waiting follow from State: Sharing gives (true, false),
                // SharingPending gives (false, true), NotSharing gives (false, false).
                state = value;

                if (state == ShareState.Sharing)
                {
                    sharing = true;
                    waiting = false;
                }
                else if (state == ShareState.NotSharing)
                {
                    sharing = false;
                    waiting = false;
                }
                else if (state == ShareState.SharingPending)
                {
                    sharing = false;
                    waiting = true;
                }

                try
                {                
                    if (PropertyChanged != null)
                    {
                        // The notifications are posted to the UI dispatcher so the setter can be
                        // called from any thread. PropertyChanged is checked again inside the
                        // lambda because handlers may be detached before the posted call runs.
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                            {
                                // Notify the view
                                if (PropertyChanged != null)
                                {
                                    PropertyChanged(this, new PropertyChangedEventArgs("WaitingOrSharing"));
                                }
                            });
                    }

                    if (PropertyChanged != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            // Notify the view
                            if (PropertyChanged != null)
                            {
                                PropertyChanged(this, new PropertyChangedEventArgs("Sharing"));
                            }
                        });
                    }

                    if (PropertyChanged != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            // Notify the view
                            if (PropertyChanged != null)
                            {
                                PropertyChanged(this, new PropertyChangedEventArgs("Waiting"));
                            }
                        });
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        /// <summary>
        /// Every time the user enters a media folder, this property is set to point 
        /// at the media folder no matter if anything is shared from there or not.
        /// This is used to trigger the border around the last folder entered.
        /// </summary>
        /// <returns></returns>
        public MediaFolder LastOpenedMediaFolder
        {
            get
            {
                return lastOpenedMediaFolder;
            }
            set
            {
                lastOpenedMediaFolder = value;
            }
        }

        /// <summary>
        /// Every time the user requests a media item from a folder, this property is set to reflect
        /// which folder was in question. This is then used as the current folder reference no matter
        /// which media is played from the media player user interface.
        /// This can help since the reference becomes changed when shares are made from 
        /// the compact player view.
        /// </summary>
        /// <returns></returns>
        public MediaFolder LastRequestedMediaFolder
        {
            get
            {
                return lastRequestedMediaFolder;
            }
            set
            {
                lastRequestedMediaFolder = value;
            }
        }

        /// <summary>
        /// Whenever a media item has been successfully shared, this property is set to point at 
        /// the appropriate media folder. This can help since mixing different media types in the same
        /// folder and access to the current schemas and such is simplified. 
        /// </summary>
        /// <returns></returns>
        public MediaFolder LastSuccessfullySharedMediaFolder
        {
            get
            {
                return lastSuccessfullySharedMediaFolder;
            }
            set
            {
                lastSuccessfullySharedMediaFolder = value;
            }
        }

        /// <summary>
        /// At certain events, this property gets set with a reference to the item
        /// that was last toggled. Not to be confused with the LastSuccessfullyShared
        /// property, which reflects the latest sucessfully shared item from the media player.
        /// </summary>
        /// <returns></returns>
        public MediaItemBase LastRequestedItem
        {
            get
            {
                return lastRequested;
            }
            set
            {
                lastRequested = value;
            }
        }

        /// <summary>
        /// Whenever the MediaItemDMSPlaying.xaml is loaded, this property is updated
        /// with the latest media item which was successfully shared. This property is
        /// useful to keep track of what the DMS is currently playing, no matter where from.
        /// </summary>
        public MediaItemBase LastSuccessfullyShared
        {
            get
            {
                return lastSuccessfullyShared;
            }
            set
            {
                // Every assignment saves to isolated storage, including null, which removes the
                // stored "LastNowPlaying" entry.
                lastSuccessfullyShared = value;
                //After an item is successfully shared, we save the item
                // and the library in Isolatedstorage
                SaveNowPlaying();
            }
        }

        public MediaLibraryBase LastNowPlayingLibrary
        {
            get
            {
                return lastNowPlayingLibrary;
            }
            set
            {
                // Assigning null is ignored and keeps the library held so far. Otherwise a copy of
                // the given library is stored, never the caller's instance.
                if (value != null)
                {
                    // The previous XnaImageLibrary copy is disposed as soon as any non-null value
                    // arrives.
                    var xnalibrary = lastNowPlayingLibrary as XnaImageLibrary; // the copy held so far
                    if (xnalibrary != null)
                    {
                        xnalibrary.Dispose();
                    }

                    // Favourites are copied into an XnaImageLibrary too. Every item must be an
                    // XnaImageItem or the foreach cast throws.
                    if (value is XnaImageLibrary || value is XnaFavorateLibrary)
                    {
                        lastNowPlayingLibrary = null;
                        lastNowPlayingLibrary = new XnaImageLibrary(value.LibraryType);

                        foreach (XnaImageItem item in value)
                        {
                            try
                            {
                                XnaImageItem xnaItem = null;
                                //Get the picture from media in order to extract metaData
                                if (item.picture != null)
                                {
                                    xnaItem = new XnaImageItem(item.picture);
                                }
                                else
                                {
                                    xnaItem = new XnaImageItem(item.Source);
                                }
                                //Making a copy of the item with the mediaID which should be the same
                                if (xnaItem != null)
                                {
                                    // The MediaId is carried over so that saved and restored
                                    // entries match the ids the DMR reports.
                                    xnaItem.MediaId = item.MediaId;
                                    lastNowPlayingLibrary.Add(xnaItem);
                                }
                            }
                            catch (System.ArgumentException)
                            {
                                //do nothing!! Picture is null
                            }
                        }
                    }
                    else if (value != null && value is ImageLibrary)
                    {                        
                        lastNowPlayingLibrary = new ImageLibrary();

                        foreach (ImageItem item in value)
                        {
                            ImageItem imItem = new ImageItem(item.MediaId, ArtSize.Thumbnail, true, 0, 0.0, (byte[])null);
                            lastNowPlayingLibrary.Add(imItem);
                        }
                    }
                    else if (value != null && value is VideoLibraryFast)
                    {
                        // Only an empty VideoLibraryFast is created. No video items are copied.
                        lastNowPlayingLibrary = new VideoLibraryFast();
                    }
                    else if (value != null && value is MusicLibrary)
                    {
                        lastNowPlayingLibrary = new MusicLibrary(value.LibraryType);

                        // Music items are added as they are, unlike the image branches, which
                        // build new items.
                        foreach (MusicItem musicItem in value) {
                            lastNowPlayingLibrary.Add(musicItem);
                        }
                    }
                    else if (value != null && value is XnaMusicLibrary) {
                        lastNowPlayingLibrary = new XnaMusicLibrary(value.LibraryType);

                        foreach (XnaMusicItem musicItem in value) {
                            lastNowPlayingLibrary.Add(musicItem);
                        }

                        ((XnaMusicLibrary)lastNowPlayingLibrary).SelectedItem =
                            ((XnaMusicLibrary)value).SelectedItem;
                        ((XnaMusicLibrary)lastNowPlayingLibrary).CurrentMedia =
                            ((XnaMusicLibrary)value).CurrentMedia;
                    }
                }
            }
        }

        private List<MediaItemBase> visibleBorders = new List<MediaItemBase>();
        public void AddVisibleBorder(MediaItemBase item)
        {
            // All other borders are turned off before this one is recorded, so at most one item
            // keeps a visible border. An item already listed is not added twice.
            ClearBorders(item.MediaId);

            if (visibleBorders.IndexOf(item) < 0)
            {
                visibleBorders.Add(item);
            }
        }
        
        /// <summary>
        /// The flag is needed because lock is re-entrant on the same thread. A handler fired by
        /// IsBorderVisible that calls back in returns at once instead of looping. With the default
        /// of 0, items whose MediaId is 0 are never cleared.
        /// </summary>
        public void ClearBorders(UInt32 exceptMediaId = 0)
        {
            // Since VirtualBrowsing.xaml requires these to be updated in a special way, 
            // use a flag to avoid re-entrancy
            if (!clearingBorders)
            {
                clearingBorders = true;
                lock (visibleBorders)
                {
                    // Iterating backwards, with ArgumentOutOfRangeException caught, tolerates the
                    // list shrinking while property handlers run. Cleared items stay in the list;
                    // only RemoveBorder takes them out.
                    for (int i = visibleBorders.Count - 1; i >= 0; i--)
                    {
                        try
                        {
                            if (exceptMediaId != visibleBorders[i].MediaId)
                            {
                                visibleBorders[i].IsBorderVisible = false;
                            }
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            // do nothing
                        }
                    }
                }
                clearingBorders = false;
            }
        }

        public void RemoveBorder(UInt32 inMediaId)
        {
            // Since VirtualBrowsing.xaml requires these to be updated in a special way, 
            // use a flag to avoid re-entrancy
            if (!removeBorders)
            {
                removeBorders = true;
                lock (visibleBorders)
                {
                    if (visibleBorders.Count > 0)
                    {
                        // Going backwards keeps the remaining indices valid after Remove. Every
                        // entry with the given MediaId is hidden and removed.
                        for (int i = (visibleBorders.Count - 1); i >= 0; i--)
                        {
                            try
                            {
                                if (inMediaId == visibleBorders[i].MediaId)
                                {
                                    visibleBorders[i].IsBorderVisible = false;
                                    visibleBorders.Remove(visibleBorders[i]);
                                }
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                                // do nothing
                            }
                        }
                    }
                }
                removeBorders = false;
            }
        }

        private List<MediaItemBase> visibleFolderBorders = new List<MediaItemBase>();
        public void AddVisibleFolderBorder(MediaItemBase item)
        {
            ClearFolderBorders(item.MediaId);

            if (visibleFolderBorders.IndexOf(item) < 0)
            {
                visibleFolderBorders.Add(item);
            }
        }

        /// <summary>
        /// This mirrors ClearBorders for folder borders, with its own flag, so clearing item
        /// borders and clearing folder borders do not block each other.
        /// </summary>
        public void ClearFolderBorders(UInt32 exceptMediaId = 0)
        {
            if (!clearingFolderBorders)
            {
                clearingFolderBorders = true;
                lock (visibleFolderBorders)
                {
                    if (visibleFolderBorders.Count > 0)
                    {
                        for (int i = visibleFolderBorders.Count - 1; i >= 0; i--)
                        {
                            try
                            {
                                if (exceptMediaId != visibleFolderBorders[i].MediaId)
                                {
                                    visibleFolderBorders[i].IsFolderBorderVisible = false;
                                }
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                                // do nothing
                            }
                        }
                    }
                }
                clearingFolderBorders = false;
            }
        }

        public void RemoveFolderBorder(UInt32 inMediaId)
        {
            if (!removeFolderBorders)
            {
                removeFolderBorders = true;

                lock (visibleFolderBorders)
                {
                    // There is no try/catch here, unlike RemoveBorder. The backward loop keeps the
                    // indices valid after each Remove.
                    for (int i = visibleFolderBorders.Count - 1; i >= 0; i--)
                    {
                        if (inMediaId == visibleFolderBorders[i].MediaId)
                        {
                            visibleFolderBorders[i].IsFolderBorderVisible = false;
                            visibleFolderBorders.Remove(visibleFolderBorders[i]);
                        }
                    }
                }
                removeFolderBorders = false;
            }
        }

        /// <summary>
        /// Only a held XnaImageLibrary copy needs disposing; the other references are left as they
        /// are.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose managed resources here
                var xnalibrary = lastNowPlayingLibrary as XnaImageLibrary;
                if (xnalibrary != null)
                {
                    xnalibrary.Dispose();
                }
            }
        }

        private MediaLibraryBase lastNowPlayingLibrary;
        private MediaLibraryBase settingsSavedLibrary;
        private MediaItemBase lastRequested;
        private MediaItemBase lastSuccessfullyShared;
        private MediaFolder lastOpenedMediaFolder;
        private MediaFolder lastRequestedMediaFolder;
        private MediaFolder lastSuccessfullySharedMediaFolder;

        public void Dispose()
        {
            Dispose(true);

            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        public void SaveNowPlaying()
        {
            // "LastNowPlaying" is removed first because IsolatedStorageSettings.Add throws on an
            // existing key. It stays removed when either the library or the item is null, and Save
            // below still persists that removal.
            IsolatedStorageSettings.ApplicationSettings.Remove("LastNowPlaying");
            if (lastNowPlayingLibrary != null && lastSuccessfullyShared != null) {
                PreviouslyPlayingItem ppi = new PreviouslyPlayingItem();
                List<PreviouslyPlayingItem> list = new List<PreviouslyPlayingItem>();
                ppi.MediaId = lastSuccessfullyShared.MediaId;
                ppi.Type = (MediaType)lastSuccessfullyShared.MediaType;
                AddPPMetaData(ppi, lastSuccessfullyShared);

                // The library list is rebuilt only when a different library instance is held than
                // at the last save. Saving again with the same instance rewrites just the current
                // item.
                if (this.settingsSavedLibrary != this.lastNowPlayingLibrary)
                {
                    this.settingsSavedLibrary = lastNowPlayingLibrary;
                    //Save the library
                    for (int i = 0; i < lastNowPlayingLibrary.Count; i++)
                    {
                        PreviouslyPlayingItem ppiItem = new PreviouslyPlayingItem();
                        ppiItem.MediaId = lastNowPlayingLibrary[i].MediaId;
                        ppiItem.Type = (MediaType)lastNowPlayingLibrary[i].MediaType;
                        AddPPMetaData(ppiItem, lastNowPlayingLibrary[i]);
                        list.Add(ppiItem);
                    }
                    IsolatedStorageSettings.ApplicationSettings.Remove("LastNowPlayingLibrary");
                    IsolatedStorageSettings.ApplicationSettings.Add("LastNowPlayingLibrary", list);
                }
                IsolatedStorageSettings.ApplicationSettings.Add("LastNowPlaying", ppi);
            }
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        // create PreviouslyPlayingItem
        static void AddPPMetaData(PreviouslyPlayingItem ppi, MediaItemBase mib)
        {
            // Video entries must be VideoItem and music entries XnaMusicItem, or the cast throws
            // InvalidCastException. Photos carry only MediaId and Type.
            if (ppi.Type == MediaType.Video)
            {
                ppi.Length = ((VideoItem)mib).Length;
            }

            if (ppi.Type == MediaType.Music)
            {
                XnaMusicItem musicItem = ((XnaMusicItem)mib);
                ppi.Artist = musicItem.Artist;
                ppi.Album = musicItem.Album;
                ppi.Title = musicItem.Title;
                ppi.Length = musicItem.Length;
            }
        }

        // extract values from PreviouslyPlayingItem
        static void ExtractPPIMedtaData(PreviouslyPlayingItem ppi, MediaItemBase mib)
        {
            // This must stay the mirror of AddPPMetaData: the same types and the same fields.
            if (ppi.Type == MediaType.Video) {
                ((VideoItem)mib).Length = ppi.Length;
            }

            if (ppi.Type == MediaType.Music) {
                XnaMusicItem musicItem = ((XnaMusicItem)mib);
                musicItem.Artist = ppi.Artist;
                musicItem.Album = ppi.Album;
                musicItem.Title = ppi.Title;
                musicItem.Length = ppi.Length;
            }
        }

        public void GetLastSessionNowPlaying()
        {
            PreviouslyPlayingItem ppi;
            List<PreviouslyPlayingItem> playlist;
            uint[] mediaIdList;

            //Check if there is already a DMS playing.
            //If it is playing we read the playlist, otherwise we stop here
            try
            {
                MediaType newType;
                string results;
                // A COMException here means the DMR has nothing playing, and an empty id list is
                // treated the same way. In both cases nothing is restored.
                DMRPlaylist.PlaylistGet(out results, out newType);
                mediaIdList = MediaComConverters.StringToArrayUInt32(results);
                if (mediaIdList.Length == 0)
                    return;
            }
            catch (COMException)
            {
                //DMR has no content playing
                return;
            }

            //check if we still have slideshow playing
            if (IsolatedStorageSettings.ApplicationSettings.Contains("LastNowPlaying"))
            {
                // Restoring only goes ahead when the stored item's MediaId equals the first id of
                // the playlist the DMR reports. On a mismatch the stored entry is treated as
                // stale: the item is cleared and State is left untouched.
                ppi = (PreviouslyPlayingItem)IsolatedStorageSettings.ApplicationSettings["LastNowPlaying"];
                switch (ppi.Type)
                {
                    case MediaType.Video:
                        // This assigns the backing fields directly, not the properties, so
                        // restoring never triggers SaveNowPlaying or the library copy logic.
                        this.lastSuccessfullyShared = new VideoItem(ppi.MediaId);
                        ExtractPPIMedtaData(ppi, lastSuccessfullyShared);
                        break;
                    case MediaType.Photo:
                        this.lastSuccessfullyShared = null;
                        break;
                    case MediaType.Music:
                        this.lastSuccessfullyShared = new XnaMusicItem(ppi.MediaId);
                        ExtractPPIMedtaData(ppi, lastSuccessfullyShared);
                        break;
                    default:
                        this.lastSuccessfullyShared = null;
                        break;
                }
                if (mediaIdList[0] != ppi.MediaId)
                {
                    lastSuccessfullyShared = null;
                    return;
                }
            }
            else
            {
                return;
            }

            if (lastSuccessfullyShared == null)
            {
                // A stored photo or unknown type ends here as NotSharing. A restored video or
                // music item does not set State to Sharing anywhere in this method.
                State = ShareState.NotSharing;
                return;
            }

            //we check if there is a playlist in isolatedstorage
            if (IsolatedStorageSettings.ApplicationSettings.Contains("LastNowPlayingLibrary"))
            {
                playlist = (List<PreviouslyPlayingItem>)IsolatedStorageSettings.ApplicationSettings["LastNowPlayingLibrary"];

                //If playlist is not empty we check what type it is and then 
                // add all the different items to the library
                if (playlist.Count > 0)
                {
                    // The library type is taken from the first stored entry only. An empty stored
                    // list gives a MixedMediaLibrary, which is what a saved video session
                    // produces, because the video copy in the LastNowPlayingLibrary setter holds
                    // no items.
                    switch (playlist[0].Type)
                    {
                        case MediaType.Video:
                        lastNowPlayingLibrary = new VideoLibraryFast();
                            break;
                        case MediaType.Photo:
                            //the photos are added below as thumbnails, as the setter does
                            lastNowPlayingLibrary = new ImageLibrary();
                            break;
                        case MediaType.Music:
                            lastNowPlayingLibrary = new XnaMusicLibrary();
                            break;
                        default:
                            this.lastNowPlayingLibrary = null;
                            break;
                    }
                }
                else
                {
                    lastNowPlayingLibrary = new MixedMediaLibrary();
                }

                // Video entries are skipped, so a restored video library stays empty. Photos come
                // back as thumbnail ImageItems, and music items get their saved artist, album,
                // title and length.
                for (int i = 0; i < playlist.Count; i++)
                {
                    switch (playlist[i].Type)
                    {
                        case MediaType.Video:
                            break;
                        case MediaType.Photo:
                            ImageItem ImItem = new ImageItem(playlist[i].MediaId, ArtSize.Thumbnail, false, 0, 0.0, (byte[])null);
                            lastNowPlayingLibrary.Add(ImItem);
                            break;
                        case MediaType.Music:
                            XnaMusicItem mItem = new XnaMusicItem(playlist[i].MediaId);
                            ExtractPPIMedtaData(playlist[i], mItem);
                            lastNowPlayingLibrary.Add(mItem);
                            break;
                        default:
                            break;
                    }
                }
                // Only music re-sends the rebuilt playlist to the DMR, positioned at the restored
                // item. Photo and video leave the DMR as it is.
                switch ((MediaType)this.lastSuccessfullyShared.MediaType)
                {
                    case MediaType.Music:
                        DMR.instance.Playlist.SetPlaylist(this.lastNowPlayingLibrary, this.lastSuccessfullyShared.MediaId);
                        break;
                    case MediaType.Photo:
                        break;
                    case MediaType.Video:
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
