// Stand-in for the COM interfaces of comediashare.dll, the phone's DLNA engine: IMediaShare and IMediaShare3
// (what the app calls), and the IMSD* callback interfaces (what the app implements, DMR.cs and
// PanoramaViewModel.cs). Shapes are taken from the app's call sites; wire formats are those MediaComConverters
// decodes: ID lists pack each uint32 in two UTF-16 units (low first), names are joined by U+FDD0, dates are
// FILETIMEs in four units, images are JPEG bytes two per unit. Empty lists are "", never null.
using System;

namespace MediaSharing
{
    /// <summary>The renderer playlist, the part DMRPlaylist reaches through its IMediaShare reference.</summary>
    public interface IMediaShare
    {
        /// <summary>Empties the selected renderer's playlist and sets its media type.</summary>
        void PlaylistReset(MediaType type);

        /// <summary>Inserts a media-library item at the index.</summary>
        void PlaylistItemInsert(uint index, uint mediaId);

        /// <summary>Loads that playlist item on the renderer and starts it (TRANSITIONING, then PLAYING).</summary>
        void PlaylistIndexSet(uint index);
    }

    public interface IMediaShare3 : IMediaShare
    {
        #region Life-cycle and callbacks
        void Initialize();
        void Uninitialize();
        void GetVersionInfo(out string driverVersion, out string dmcVersion);
        void RegisterForSyncUpdate(IMSDSyncUpdateCallback callback);
        void UnregisterSyncUpdate();
        void RegisterForDeviceUpdate(IMSDDiscoveryUpdateCallback callback);
        void UnregisterDeviceUpdate();
        void RegisterForPlaybackUpdate(IMSDPlaybackUpdateCallback callback);
        void UnregisterPlaybackUpdate();
        void RegisterForServerUpdate(IMSDDiscoveryUpdateCallback callback);
        #endregion

        #region Renderer (DMR)
        /// <summary>Both null when no renderer is selected.</summary>
        void GetSelectedDMR(out string udn, out string friendlyName);

        /// <summary>null deselects; a UDN not on the network throws FileNotFoundException.</summary>
        void SetSelectedDMR(string udn);

        /// <summary>A RenderState value; 0 when no renderer is selected.</summary>
        void GetRenderState(out uint state);

        /// <summary>The position of the current item in milliseconds.</summary>
        void GetPlaytime(out int milliseconds);

        void MediaControl(MediaCommand command, int value);

        /// <summary>Inserts a JPEG the media library does not hold: data packs the bytes two per unit.</summary>
        void PlaylistExternalItemInsert(uint index, string data, uint byteLength, string extra);

        /// <summary>The playlist's IDs (an external JPEG is 0xFFFFFFFF) and its media type; the flag is not used.</summary>
        void PlaylistGet(bool flag, out string mediaIds, out MediaType type);
        #endregion

        #region Media library ("Z" = the Zune media database)
        void GetZPhotoIds(uint albumId, out string ids);
        void GetZPhotoAlbumIds(uint albumId, out string ids);
        void GetZPhotoAlbums(string ids, int count, out string names);
        void GetZPhotos(string ids, int count, out string names, out string dates);
        void GetZPhotoFavoriteIds(out string ids);
        void GetZVideoIds(VideoType type, uint albumId, out string ids);
        void GetZVideos(string ids, int count, out string attributes, out string names, out string dates, out string lengths, out string artists, out string series);
        void GetZMusicSongIds(uint parentId, out string ids);
        void GetZMusicSongs(string ids, int count, out string titles, out string albums, out string artists, out string lengths);
        void GetZMusicAlbumIds(uint parentId, out string ids);
        void GetZMusicAlbums(string ids, int count, out string albums, out string artists, out string dates);
        void GetZMusicArtistIds(out string ids);
        void GetZMusicArtists(string ids, int count, out string artists);
        void GetZMusicGenreIds(out string ids);
        void GetZMusicGenres(string ids, int count, out string genres);
        void GetZMusicPlaylistIds(out string ids);
        void GetZMusicPlaylists(string ids, int count, out string names, out string songCounts, out string lengths);
        void GetImage(uint mediaId, ArtSize size, out string data);
        #endregion

        #region Wi-Fi and the phone's own media server
        int GetConnectedWifiEx(out string ssid, out string bssid);
        int LocalServerGetStatus(out bool running);
        int LocalServerIsCurrentNetworkAllowed(out bool allowed);
        int LocalServerGetAllowedNetworkList(out uint count, out string names);
        void LocalServerAddAllowedNetwork(string ssid, string bssid);
        int LocalServerRemoveAllowedNetwork(uint index);
        void LocalServerStart();
        int LocalServerStop();
        #endregion

        #region Remote media servers (DMS)
        void SetSelectedDMS(string udn);
        void RemoteDMSGetSearchCapabilities(out string capabilities);
        void RemoteDMSGetSortCapabilities(out string capabilities);
        void RemoteDMSBrowse(string objectId, string browseFlag, string filter, uint startingIndex, uint requestedCount, string sortCriteria, out string result, out uint numberReturned, out uint totalMatches, out uint updateId);
        void GetRemoteObjectInfo(string objectId, out uint childCount, out string dirtyFlag, out string id, out string parentId, out string restricted, out string title, out string objectClass);
        void GetRemoteAdditionalObjectInfo(string objectId, out string author, out string genre, out string description);
        #endregion
    }

    /// <summary>Renderers appearing on and leaving the network.</summary>
    public interface IMSDDiscoveryUpdateCallback
    {
        void DeviceAdded(string deviceUDN, string friendlyName);
        void DeviceRemoved(string deviceUDN);
    }

    /// <summary>The selected renderer's state changes.</summary>
    public interface IMSDPlaybackUpdateCallback
    {
        void RendererStateUpdate(uint rendererState);
    }

    /// <summary>The second version adds the report of a renderer lost through an error.</summary>
    public interface IMSDPlaybackUpdateCallbackV2 : IMSDPlaybackUpdateCallback
    {
        void RendererDisconnect();
    }

    /// <summary>Zune sync locking (true) and releasing (false) the media library.</summary>
    public interface IMSDSyncUpdateCallback
    {
        void SyncStateChanged(bool syncActive);
    }
}
