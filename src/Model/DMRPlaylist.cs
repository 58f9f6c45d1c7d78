using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DlnaApplication.Utils;
using MediaSharing;

namespace DlnaApplication.Model
{
    /// <summary>
    /// Keeps the queue locally as media IDs and hands the renderer one item at a time. Every play
    /// resets the renderer playlist, inserts a single item at position 0 and selects index 0, so
    /// currentIndex only tracks the position in the local queue.
    /// </summary>
    internal class DMRPlaylist
    {
        private IMediaShare shareInterface;
        private MediaLibraryBase playlistMedia;

        private bool autoAdvance = false;

        private uint currentIndex = 0;

        public bool IgnoreStopEvent
        {
            get { return ignoreStopEvent; }
            set { this.ignoreStopEvent = value; }
        }

        public bool UseXnaLib { get; set; }

        public MediaType CurrentMediaType { get; set; }

        public bool AutoAdvancing
        {
            get { return autoAdvance; }
        }


        RecentItems recentItems = RecentItems.Instance();
        /// <summary>
        /// Media IDs in queue order. An ID of 0 marks an entry that PlayThis skips.
        /// </summary>
        private List<uint> rendererPlaylist = new List<uint>();

        private bool ignoreStopEvent = false;

        internal DMRPlaylist(IMediaShare shareInterface)
        {
            this.shareInterface = shareInterface;
            UseXnaLib = false;
        }

        /// <summary>
        /// Resets the playlist of the shared media.
        /// </summary>
        internal void Reset(MediaItemBase.MediaExtendedType mediaType)
        {
            // Cast by numeric value from the extended type.
            MediaType type = (MediaType) mediaType;

            // Media type will be changed. So set back the global state.
            DMR.Instance().ResetShareNokiaLogo();

            // When not connected this throws DMRConnectionException and playlistMedia is kept.
            if (DMR.Instance().CheckConnectionState())
            {
                shareInterface.PlaylistReset(type);
                playlistMedia = null;
            }
            else
            {
                throw new DMRConnectionException();
            }
        }

        /// <summary>
        /// Enables/disables auto-advance.
        /// </summary>
        /// <param name="autoAdvanceOn">If auto-advance should be on.</param>
        internal void ToggleAutoAdvance(bool autoAdvanceOn)
        {
            autoAdvance = autoAdvanceOn;
        }

        internal static void PlaylistGet(out string mediaids, out MediaType mediatype)
        {
            MediaComBridge.mediaShareInterface.PlaylistGet(false, out mediaids, out mediatype);
        }

        internal uint GetRendererPlaylistIndex()
        {
            return currentIndex;
        }

        public bool SilentPlaying { get; set; }

        internal void SilentPlay(ExternalImage img)
        {
            // A null or empty image, or a missing connection, is ignored without an exception,
            // unlike Play.
            if(img != null && img.ByteLength() > 0)
            {
                if(DMR.Instance().CheckConnectionState() == true)
                {
                    try
                    {
                        SilentPlaying = true;
                        // ALways reset to the same defined type!
                        MediaComBridge.mediaShareInterface.PlaylistReset(MediaType.IntegratedPhoto);
                        
                        // ... insert the external item ...
                        MediaComBridge.mediaShareInterface.PlaylistExternalItemInsert(0, img.ToString(), img.ByteLength(), "");
                        
                        MediaComBridge.mediaShareInterface.PlaylistIndexSet(0);
                    }
                    catch (COMException ex)
                    {
                        DebugUtils.printExceptionToTrace("SilentPlay - Got exception while playing media", ex);
                    }
                }
            }
        }

        internal void Play(MediaItemBase item)
        {
            // Returns before the sharing status is touched.
            if(item.MediaId == 0)
            {
                return; // Don't try to play Video or Music when the MediaId is 0. It is only valid for IMAGES
            }
            
            // Marked pending before the connection check, and every failure path below sets
            // NotSharing.
            DMR.instance.SharingStatus.State = DMRSharingStatus.ShareState.SharingPending;
            DMR.instance.SharingStatus.LastRequestedItem = item;

            CurrentMediaType = (MediaType)item.MediaType;
            autoAdvance = false;
            if (DMR.Instance().CheckConnectionState() == true)
            {
                try
                {
                    if(item.MediaType == MediaItemBase.MediaExtendedType.Photo
                        || item.MediaType == MediaItemBase.MediaExtendedType.IntegratedPhoto)
                    {
                        // load aspectRatio and other EXIF infos
                        if(item.AspectRatio == 0)
                        {
                            ((XnaImageItem)item).LoadEXIFInfo();
                        }
                    }
                    // The single item replaces the list played before: its copy goes with it
                    playlistMedia = null;
                    // Unrotated items go to the renderer by media ID. Rotated ones are sent as an
                    // external image.
                    if (item.RotationAngle == 0)
                    {
                        recentItems.AddRecentItem(item);
                        rendererPlaylist.Clear();
                        currentIndex = 0;
                        rendererPlaylist.Add(item.MediaId);
                        shareInterface.PlaylistReset(CurrentMediaType);
                        shareInterface.PlaylistItemInsert(currentIndex, item.MediaId);
                        shareInterface.PlaylistIndexSet(currentIndex);

                        DMR.Instance().ResetShareNokiaLogo();
                    }
                    else
                    {
                        ExternalImage image = new ExternalImage(item);
                        recentItems.AddRecentItem(item);
                        rendererPlaylist.Clear();
                        // ALways reset to the defined type!
                        MediaComBridge.mediaShareInterface.PlaylistReset(MediaType.IntegratedPhoto);
                        rendererPlaylist.Add(item.MediaId);

                        // ... insert the ext item
                        MediaComBridge.mediaShareInterface.PlaylistExternalItemInsert(0, image.ToString(), image.ByteLength(), "");

                        MediaComBridge.mediaShareInterface.PlaylistIndexSet(0);

                        DMR.Instance().ResetShareNokiaLogo();
                    }
                    DMR.instance.SharingStatus.LastSuccessfullyShared = item;
                    DMR.instance.SharingStatus.State = DMRSharingStatus.ShareState.Sharing;
                }
                catch (COMException ex)
                {
                    DebugUtils.printExceptionToTrace("Got exception while playing media", ex);
                    DMR.instance.SharingStatus.State = DMRSharingStatus.ShareState.NotSharing;
                    // A COM failure is rethrown only when the connection is gone. Otherwise it is
                    // logged and the status stays NotSharing.
                    if(DMR.Instance().CheckConnectionState() != true)
                    {
                        throw new DMRConnectionException();
                    }
                }
            }
            else
            {
                DMR.instance.SharingStatus.State = DMRSharingStatus.ShareState.NotSharing;
                throw new DMRConnectionException();
            }
        }

        /// <summary>
        /// The default startId normally matches no item, so playback starts at the first entry.
        /// </summary>
        internal void Play(MediaType mediaType, MediaLibraryBase library, uint startId = 0xffffffff)
        {
            // save current index just in order to be able to go back if this fails.
            uint prevIndex = currentIndex;

            // status will be set to PlayPending again and we need to remember the status
            DMRSharingStatus.ShareState prevState = DMR.instance.SharingStatus.State;

            if (DMR.Instance().CheckConnectionState() == true)
            {
                // Set IgnoreStopEvent because we know, tha we J just trigger the Renderer to change to the next media
                // The Renderer will stop playback and start the new one, if if has in instance been
                // playing before.
                if (DMR.instance.SharingStatus.Sharing ||
                    DMR.instance.SharingStatus.State == DMRSharingStatus.ShareState.SharingPending)
                {
                    this.ignoreStopEvent = true;
                }

                try
                {
                    rendererPlaylist.Clear();
                    // Only an audio playlist auto-advances.
                    autoAdvance = (mediaType == MediaType.PlaylistAudio);
                    MediaItemBase item = null;
                    DMR.instance.SharingStatus.LastRequestedMediaFolder = DMR.instance.SharingStatus.LastOpenedMediaFolder;
                    DMR.instance.SharingStatus.State = DMRSharingStatus.ShareState.SharingPending;

                    // Media type of list is not always the type of the content item.
                    // So, make sure we use the right media type of the item being played.
                    currentIndex = 0;
                    // If startId occurs more than once, the last match wins: IDs [5, 7, 5] with
                    // startId 5 give currentIndex 2.
                    for (int i = 0; i < library.Count; i++)
                    {
                        rendererPlaylist.Add(library[i].MediaId);
                        if (startId == library[i].MediaId)
                        {
                            currentIndex = (uint) i;
                            item = library[i];

                            // jump to mediatype switch if more than one item in the queue 
                            CurrentMediaType = (MediaType)library[i].MediaType;
                        }
                    }
                    // Here currentIndex is either 0 or a found position, so this only triggers for
                    // an empty library.
                    if (currentIndex >= rendererPlaylist.Count)
                    {
                        DMR.instance.SharingStatus.State = prevState;
                        currentIndex = prevIndex;
                        return; // Id was not found.
                    }

                    // With no match for startId, this falls back to the entry at currentIndex,
                    // which is 0.
                    if (item == null)
                    {
                        // We enter this portion of code e.g. when we started the picture
                        // carousel by selecting the 2nd image on screen after the connection was
                        // lost, attempting to start playback. During the lost connection
                        // the image list got refreshed so all MediaItems where wiped out.
                        // The send event (refresh after load and creation on new renderer item)
                        // should handle this request quickly while playback (picture list)
                        // is already showing in foreground.
                        if (rendererPlaylist.Count > 0)
                        {
                            item = library[(int)currentIndex];
                            CurrentMediaType = (MediaType) library[(int) currentIndex].MediaType;
                        }
                    }
                    if (item.MediaId == 0)  // Can be that the item was meanwhile deleted on the media controller. If so try to get another item.
                    {
                        // The loop does not stop at the first hit, so the last non-zero ID is
                        // taken: IDs [0, 4, 9] give currentIndex 2.
                        for (int i = 0; i < rendererPlaylist.Count; i++)
                        {
                            if(rendererPlaylist[i] > 0)
                            {
                                currentIndex = (uint) i;
                                item = library[(int)currentIndex];
                                CurrentMediaType = (MediaType)library[(int) currentIndex].MediaType;
                            }
                        }
                        if (item.MediaId == 0)  // If item is again 0 - return, because maybe there was no media type Allowed on the renderer.
                        {
                            DMR.instance.SharingStatus.State = prevState;
                            currentIndex = prevIndex;
                            return;
                        }
                    }
                    MediaComBridge.mediaShareInterface.PlaylistReset(CurrentMediaType);

                    if(mediaType == MediaType.IntegratedPhoto)
                    {
                        // In this branch item must be an ExternalImage, and LastSuccessfullyShared
                        // is not updated.
                        ExternalImage image = (ExternalImage)item;
                        MediaComBridge.mediaShareInterface.PlaylistExternalItemInsert(0, image.ToString(), image.ByteLength(), "");
                    }
                    else
                    {
                        MediaComBridge.mediaShareInterface.PlaylistItemInsert(0, item.MediaId);
                        DMR.instance.SharingStatus.LastSuccessfullyShared = item;
                    }
                    // PlayThis indexes this copy with currentIndex, so it must stay in the same
                    // order as rendererPlaylist.
                    playlistMedia = library.Copy();
                    recentItems.AddRecentItem(library[(int)currentIndex]);

                    MediaComBridge.mediaShareInterface.PlaylistIndexSet(0);

                    DMR.Instance().ResetShareNokiaLogo();
                }
                catch (COMException ex)
                {
                    DebugUtils.printExceptionToTrace("Got exception while playing media", ex);
                    DMR.instance.SharingStatus.State = DMRSharingStatus.ShareState.NotSharing;
                    if (DMR.Instance().CheckConnectionState() != true)
                    {
                        throw new DMRConnectionException();
                    }
                }
            }
            else
            {
                throw new DMRConnectionException();
            }
        }

        public bool IsPlayListValid()
        {
            if (rendererPlaylist.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the local queue without contacting the renderer. If currentId is not found,
        /// currentIndex keeps its old value. autoAdvance is only ever switched on here, never off.
        /// </summary>
        public void SetPlaylist(MediaLibraryBase library, uint currentId)
        {
            rendererPlaylist.Clear();

            for (int i = 0; i < library.Count; i++)
            {
                rendererPlaylist.Add(library[i].MediaId);
                if (currentId == library[i].MediaId)
                {
                    currentIndex = (uint)i;

                    // jump to mediatype switch if more than one item in the queue 
                    CurrentMediaType = (MediaType)library[i].MediaType;
                    if (CurrentMediaType == MediaType.PlaylistAudio)
                    {
                        autoAdvance = true;
                    }
                }
            }

            playlistMedia = library.Copy();
        }

        public void SetPlayListIndex(uint index)
        {
            currentIndex = index;
            PlayThis();
        }

        public void AddItemToRecents(int index)
        {
            if (playlistMedia != null && index >= 0)
            {
                int validIndex = index >= playlistMedia.Count ? playlistMedia.Count - 1 : index;
            }
        }

        /// <summary>
        /// May step past the end, in which case PlayThis moves the index back to the last entry
        /// without sending anything.
        /// </summary>
        public void PlayNext()
        {
            ++currentIndex;

            PlayThis();
        }

        public void PlayPrevious()
        {
            // Keeps the unsigned index from wrapping below 0.
            if (currentIndex > 0)
            {
                --currentIndex;
            }

            PlayThis();
        }

        private void PlayThis()
        {
            try
            {
                // Set IgnoreStopEvent because we know, tha we J just trigger the Renderer to change to the next media
                // The Renderer will stop playback and start the new one, if if has in instance been
                // playing before.
                if (DMR.instance.SharingStatus.Sharing ||
                    DMR.instance.SharingStatus.State == DMRSharingStatus.ShareState.SharingPending)
                {
                    this.ignoreStopEvent = true;
                }

                // Without a copied list (after a single-item Play or Reset), the index still moves
                // but nothing is sent.
                if (playlistMedia != null)
                {
                    // As we try to skip unplayable videos we should check if an item is actually here.
                    while (currentIndex < rendererPlaylist.Count && rendererPlaylist[(int) currentIndex] == 0)
                    {
                        ++currentIndex;
                    }

                    if (currentIndex < rendererPlaylist.Count)
                    {
                        // Assumes playlistMedia and rendererPlaylist were built from the same
                        // library.
                        CurrentMediaType = (MediaType)playlistMedia[(int)currentIndex].MediaType;
                        DMR.instance.SharingStatus.LastSuccessfullyShared = playlistMedia[(int)currentIndex];
                        recentItems.AddRecentItem(playlistMedia[(int)currentIndex]);
                        MediaComBridge.mediaShareInterface.PlaylistReset(CurrentMediaType);
                        MediaComBridge.mediaShareInterface.PlaylistItemInsert(0, rendererPlaylist[(int)currentIndex]);
                        MediaComBridge.mediaShareInterface.PlaylistIndexSet(0);

                    }
                    else
                    {
                        // Past the end, the renderer keeps its current item. With an empty queue,
                        // Count - 1 is -1, which casts to uint.MaxValue.
                        currentIndex = (uint)(rendererPlaylist.Count-1);
                    }
                }
            }
            catch (COMException)
            {
                DMR.instance.SharingStatus.State = DMRSharingStatus.ShareState.NotSharing;
            }
        }
    }
}
