// Stand-in for comediashare.dll's MediaShare3 object, the phone's DLNA engine: it reads the phone's media
// database, Wi-Fi and renderers from the phone folder (re-read on each call and every 200 ms), drives the
// selected renderer (Renderer.cs), keeps the local server's state and calls the app back on its own thread.
// Creating a new engine shuts the previous one down; MediaSharing.Renderers shows the newest.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using PhoneStandIn;

[assembly: System.Reflection.AssemblyVersion("1.0.0.0")]

namespace MediaSharing
{
    /// <summary>Stand-in for the device set-up the app runs before it creates the engine.</summary>
    public static class Devices
    {
        public static void Initialize()
        {
        }
    }

    public class MediaShare3 : IMediaShare3
    {
        private static readonly object CurrentLock = new object();
        private static MediaShare3 current;

        internal readonly object Sync = new object();
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private Thread thread;
        private bool alive;

        private IMSDSyncUpdateCallback syncCallback;
        private IMSDDiscoveryUpdateCallback deviceCallback;
        private IMSDPlaybackUpdateCallback playbackCallback;
        private bool syncActive;

        // What MediaSharing.Renderers shows; read and written under Sync.
        internal Renderer SelectedRenderer;
        internal List<RendererInfo> Present = new List<RendererInfo>();
        internal bool ServerRunning;
        internal string ServerSsid;
        internal readonly List<WifiInfo> AllowedNetworks = new List<WifiInfo>();
        internal int CallbacksDelivered;

        /// <summary>Throws COMException when the phone folder says the driver is not installed.</summary>
        public MediaShare3()
        {
            lock (CurrentLock)
            {
                if (current != null)
                {
                    current.Shutdown();
                    current = null;
                }
                PhoneFolder phone = PhoneFolder.Load();
                if (!phone.DriverInstalled)
                {
                    throw new COMException("The media sharing driver is not installed.", unchecked((int)0x80040154));
                }
                syncActive = phone.ZuneSync;
                Survey(phone);
                current = this;
            }
            StartThread();
        }

        internal static MediaShare3 Current
        {
            get { lock (CurrentLock) { return current; } }
        }

        internal static COMException Failure(string message)
        {
            return new COMException(message, unchecked((int)0x80004005));
        }

        #region Life-cycle and the engine thread

        public void Initialize()
        {
            StartThread();
        }

        /// <summary>Stops discovery and all callbacks; tolerated when called again.</summary>
        public void Uninitialize()
        {
            lock (Sync)
            {
                syncCallback = null;
                deviceCallback = null;
                playbackCallback = null;
            }
            StopThread();
        }

        public void GetVersionInfo(out string driverVersion, out string dmcVersion)
        {
            driverVersion = typeof(MediaShare3).Assembly.GetName().Version.ToString();
            dmcVersion = driverVersion;
        }

        private void Shutdown()
        {
            Uninitialize();
            lock (Sync)
            {
                Deselect();
            }
        }

        private void StartThread()
        {
            lock (Sync)
            {
                if (alive)
                {
                    return;
                }
                alive = true;
                thread = new Thread(Run);
                thread.Name = "MediaShare engine";
                thread.IsBackground = true;
                thread.Start();
            }
        }

        private void StopThread()
        {
            Thread stopping;
            lock (Sync)
            {
                if (!alive)
                {
                    return;
                }
                alive = false;
                stopping = thread;
            }
            work.Add(delegate { });
            if (stopping != Thread.CurrentThread)
            {
                stopping.Join(2000);
            }
        }

        /// <summary>Delivers queued callbacks in order; checks the playing item and the phone folder between them.</summary>
        private void Run()
        {
            Thread self = Thread.CurrentThread;
            DateTime nextSurvey = DateTime.UtcNow;
            while (true)
            {
                lock (Sync)
                {
                    if (!alive || thread != self)
                    {
                        return;
                    }
                }
                Action action;
                if (work.TryTake(out action, 50))
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("MediaShare callback failed: " + e);
                    }
                }
                lock (Sync)
                {
                    if (SelectedRenderer != null)
                    {
                        SelectedRenderer.Tick();
                    }
                }
                if (DateTime.UtcNow >= nextSurvey)
                {
                    nextSurvey = DateTime.UtcNow.AddMilliseconds(200);
                    PhoneFolder phone;
                    try
                    {
                        phone = PhoneFolder.Load();
                    }
                    catch (Exception)
                    {
                        continue; // phone.json is being written or is gone for a moment: look again next time.
                    }
                    try
                    {
                        lock (Sync)
                        {
                            Survey(phone);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("MediaShare could not read the phone folder: " + e.Message);
                    }
                }
            }
        }

        internal void Post(Action action)
        {
            work.Add(action);
        }

        /// <summary>Queues a callback; it is delivered only if that callback is still the registered one.</summary>
        private void PostCallback<T>(T callback, Func<T> registered, Action<T> call) where T : class
        {
            if (callback == null)
            {
                return;
            }
            Post(delegate
            {
                bool still;
                lock (Sync)
                {
                    still = registered() == callback;
                }
                if (still)
                {
                    Deliver(delegate { call(callback); });
                }
            });
        }

        internal void PostPlayback(Action<IMSDPlaybackUpdateCallback> call)
        {
            PostCallback(playbackCallback, delegate { return playbackCallback; }, call);
        }

        private void PostDevice(Action<IMSDDiscoveryUpdateCallback> call)
        {
            PostCallback(deviceCallback, delegate { return deviceCallback; }, call);
        }

        private void Deliver(Action call)
        {
            Interlocked.Increment(ref CallbacksDelivered);
            call();
        }

        /// <summary>Compares a reading of the phone folder with what the engine saw last and reports the changes.</summary>
        private void Survey(PhoneFolder phone)
        {
            string bssid;
            string ssid = WifiSsid(phone, out bssid);
            List<RendererInfo> now = new List<RendererInfo>();
            if (ssid != null && phone.Renderers != null)
            {
                foreach (RendererInfo r in phone.Renderers)
                {
                    if (r != null && !String.IsNullOrEmpty(r.Udn) && !now.Any(n => n.Udn == r.Udn))
                    {
                        now.Add(r);
                    }
                }
            }
            foreach (RendererInfo old in Present)
            {
                string udn = old.Udn;
                if (!now.Any(n => n.Udn == udn))
                {
                    PostDevice(delegate(IMSDDiscoveryUpdateCallback cb) { cb.DeviceRemoved(udn); });
                    if (SelectedRenderer != null && SelectedRenderer.Udn == udn)
                    {
                        Deselect();
                        PostPlayback(delegate(IMSDPlaybackUpdateCallback cb)
                        {
                            IMSDPlaybackUpdateCallbackV2 v2 = cb as IMSDPlaybackUpdateCallbackV2;
                            if (v2 != null)
                            {
                                v2.RendererDisconnect();
                            }
                        });
                    }
                }
            }
            foreach (RendererInfo r in now)
            {
                string udn = r.Udn;
                string name = r.Name;
                if (!Present.Any(o => o.Udn == udn))
                {
                    PostDevice(delegate(IMSDDiscoveryUpdateCallback cb) { cb.DeviceAdded(udn, name); });
                }
            }
            Present = now;

            if (phone.ZuneSync != syncActive)
            {
                bool active = syncActive = phone.ZuneSync;
                PostCallback(syncCallback, delegate { return syncCallback; }, delegate(IMSDSyncUpdateCallback cb) { cb.SyncStateChanged(active); });
            }
            if (ServerRunning && !IsAllowed(phone))
            {
                SetServer(false, null);
            }
        }

        #endregion

        #region Callback registration

        /// <summary>Reports the current sync state before it returns when Zune sync is active.</summary>
        public void RegisterForSyncUpdate(IMSDSyncUpdateCallback callback)
        {
            bool active;
            StartThread();
            lock (Sync)
            {
                syncCallback = callback;
                active = syncActive = PhoneFolder.Load().ZuneSync;
            }
            if (active && callback != null)
            {
                Deliver(delegate { callback.SyncStateChanged(true); });
            }
        }

        public void UnregisterSyncUpdate()
        {
            lock (Sync)
            {
                syncCallback = null;
            }
        }

        /// <summary>Reports each renderer on the network, then the ones that come and go.</summary>
        public void RegisterForDeviceUpdate(IMSDDiscoveryUpdateCallback callback)
        {
            StartThread();
            lock (Sync)
            {
                deviceCallback = null;
                Survey(PhoneFolder.Load());
                deviceCallback = callback;
                foreach (RendererInfo r in Present)
                {
                    string udn = r.Udn;
                    string name = r.Name;
                    PostDevice(delegate(IMSDDiscoveryUpdateCallback cb) { cb.DeviceAdded(udn, name); });
                }
            }
        }

        public void UnregisterDeviceUpdate()
        {
            lock (Sync)
            {
                deviceCallback = null;
            }
        }

        public void RegisterForPlaybackUpdate(IMSDPlaybackUpdateCallback callback)
        {
            StartThread();
            lock (Sync)
            {
                playbackCallback = callback;
            }
        }

        public void UnregisterPlaybackUpdate()
        {
            lock (Sync)
            {
                playbackCallback = null;
            }
        }

        /// <summary>The phone folder lists no media servers, so nothing is reported.</summary>
        public void RegisterForServerUpdate(IMSDDiscoveryUpdateCallback callback)
        {
        }

        #endregion

        #region Renderer selection and control

        public void GetSelectedDMR(out string udn, out string friendlyName)
        {
            lock (Sync)
            {
                udn = SelectedRenderer != null ? SelectedRenderer.Udn : null;
                friendlyName = SelectedRenderer != null ? SelectedRenderer.Name : null;
            }
        }

        public void SetSelectedDMR(string udn)
        {
            if (udn != null)
            {
                // Reaching a renderer takes the engine a moment: the app shows "connecting" meanwhile.
                Thread.Sleep(300);
            }
            lock (Sync)
            {
                if (udn == null)
                {
                    Deselect();
                    return;
                }
                Survey(PhoneFolder.Load());
                RendererInfo found = Present.FirstOrDefault(r => r.Udn == udn);
                if (found == null)
                {
                    throw new FileNotFoundException("No renderer " + udn + " on the network.", udn);
                }
                if (SelectedRenderer != null && SelectedRenderer.Udn == udn)
                {
                    return;
                }
                Deselect();
                SelectedRenderer = new Renderer(this, found.Udn, String.IsNullOrEmpty(found.Name) ? found.Udn : found.Name);
                Console.WriteLine("renderer " + SelectedRenderer.Name + ": connected");
            }
        }

        private void Deselect()
        {
            if (SelectedRenderer != null)
            {
                SelectedRenderer.Drop();
                Console.WriteLine("renderer " + SelectedRenderer.Name + ": disconnected");
                SelectedRenderer = null;
            }
        }

        private Renderer Selected()
        {
            if (SelectedRenderer == null)
            {
                throw Failure("No renderer is selected.");
            }
            return SelectedRenderer;
        }

        public void GetRenderState(out uint state)
        {
            lock (Sync)
            {
                state = SelectedRenderer != null ? SelectedRenderer.State : 0;
            }
        }

        public void GetPlaytime(out int milliseconds)
        {
            lock (Sync)
            {
                milliseconds = (int)Selected().Position;
            }
        }

        public void MediaControl(MediaCommand command, int value)
        {
            lock (Sync)
            {
                Selected().Control(command, value);
            }
        }

        public void PlaylistReset(MediaType type)
        {
            lock (Sync)
            {
                Selected().Reset(type);
            }
        }

        public void PlaylistItemInsert(uint index, uint mediaId)
        {
            PhoneFolder phone = PhoneFolder.Load();
            SongInfo song = phone.Song(mediaId);
            VideoInfo video = phone.Video(mediaId);
            RendererItem item = new RendererItem();
            item.Id = mediaId;
            if (phone.Picture(mediaId) != null)
            {
                item.Kind = MediaType.Photo;
            }
            else if (song != null)
            {
                item.Kind = MediaType.Music;
                item.LengthMs = Milliseconds(song.Seconds);
            }
            else if (video != null)
            {
                item.Kind = MediaType.Video;
                item.LengthMs = Milliseconds(video.Seconds);
            }
            else
            {
                throw Failure("No media item " + mediaId + " on the phone.");
            }
            lock (Sync)
            {
                Selected().Insert(index, item);
            }
        }

        public void PlaylistExternalItemInsert(uint index, string data, uint byteLength, string extra)
        {
            RendererItem item = new RendererItem();
            item.Id = 0xFFFFFFFF;
            item.Kind = MediaType.IntegratedPhoto;
            item.Jpeg = Wire.ParseBytes(data, byteLength);
            lock (Sync)
            {
                Selected().Insert(index, item);
            }
        }

        public void PlaylistIndexSet(uint index)
        {
            lock (Sync)
            {
                Selected().IndexSet(index);
            }
        }

        public void PlaylistGet(bool flag, out string mediaIds, out MediaType type)
        {
            lock (Sync)
            {
                Renderer r = Selected();
                mediaIds = Wire.Ids(r.Playlist.Select(i => i.Id));
                type = r.PlaylistType;
            }
        }

        #endregion

        #region Media library

        /// <summary>The items the packed IDs name, null where find finds none.</summary>
        private static List<T> Lookup<T>(string ids, Func<uint, T> find)
        {
            return Wire.ParseIds(ids).Select(find).ToList();
        }

        private static T ById<T>(IEnumerable<T> items, uint id, Func<T, uint> idOf) where T : class
        {
            return items.FirstOrDefault(i => idOf(i) == id);
        }

        private static MusicGroup Group(List<MusicGroup> groups, uint id)
        {
            return ById(groups, id, g => g.Id);
        }

        /// <summary>Song and video lengths the way XNA's Duration.TotalMilliseconds gives them.</summary>
        private static uint Milliseconds(double seconds)
        {
            return seconds > 0 ? (uint)TimeSpan.FromSeconds(seconds).TotalMilliseconds : 0;
        }

        private static long FileTime(DateTime date)
        {
            try
            {
                return date.ToFileTime();
            }
            catch (ArgumentOutOfRangeException)
            {
                return 0;
            }
        }

        public void GetZPhotoIds(uint albumId, out string ids)
        {
            PhoneFolder phone = PhoneFolder.Load();
            IEnumerable<PictureInfo> pictures = phone.AllPictures;
            if (albumId != 0)
            {
                AlbumInfo album = ById(phone.PictureAlbums, albumId, a => a.Id);
                pictures = album != null ? album.Pictures : new List<PictureInfo>();
            }
            ids = Wire.Ids(pictures.Select(p => p.Id));
        }

        /// <summary>The root (0) holds the folder's albums; albums hold no sub-albums.</summary>
        public void GetZPhotoAlbumIds(uint albumId, out string ids)
        {
            ids = albumId == 0 ? Wire.Ids(PhoneFolder.Load().PictureAlbums.Select(a => a.Id)) : "";
        }

        /// <summary>Special albums come back as their GUID names. The count is not used (callers disagree on it).</summary>
        public void GetZPhotoAlbums(string ids, int count, out string names)
        {
            List<AlbumInfo> albums = PhoneFolder.Load().PictureAlbums;
            names = Wire.Names(Lookup(ids, id => ById(albums, id, a => a.Id)).Select(a => a == null ? null : (a.SpecialGuid ?? a.Name)));
        }

        public void GetZPhotos(string ids, int count, out string names, out string dates)
        {
            List<PictureInfo> pictures = Lookup(ids, PhoneFolder.Load().Picture);
            names = Wire.Names(pictures.Select(p => p != null ? p.Name : null));
            dates = Wire.Longs(pictures.Select(p => p != null ? FileTime(p.Date) : 0));
        }

        public void GetZPhotoFavoriteIds(out string ids)
        {
            ids = Wire.Ids(PhoneFolder.Load().AllPictures.Where(p => p.Favorite).Select(p => p.Id));
        }

        private static VideoType KindOf(VideoInfo video)
        {
            VideoType type;
            if (video.Kind != null && Enum.TryParse<VideoType>(video.Kind, true, out type) && type != VideoType.All)
            {
                return type;
            }
            return VideoType.Other;
        }

        /// <summary>Oldest first; All includes Personal. Videos sit in no album, so albumId must be 0.</summary>
        public void GetZVideoIds(VideoType type, uint albumId, out string ids)
        {
            IEnumerable<VideoInfo> videos = PhoneFolder.Load().Videos.Where(v => albumId == 0 && (type == VideoType.All || KindOf(v) == type));
            ids = Wire.Ids(videos.OrderBy(v => v.Date).Select(v => v.Id));
        }

        /// <summary>attributes: the VideoType code; dates: the video's date as FILETIME; lengths in ms.</summary>
        public void GetZVideos(string ids, int count, out string attributes, out string names, out string dates, out string lengths, out string artists, out string series)
        {
            List<VideoInfo> videos = Lookup(ids, PhoneFolder.Load().Video);
            int missing = videos.IndexOf(null);
            if (missing >= 0)
            {
                throw Failure("No video " + Wire.ParseIds(ids)[missing] + " on the phone.");
            }
            attributes = Wire.Shorts(videos.Select(v => (ushort)KindOf(v)));
            names = Wire.Names(videos.Select(v => v.Name));
            dates = Wire.Longs(videos.Select(v => FileTime(v.Date)));
            lengths = Wire.Ids(videos.Select(v => Milliseconds(v.Seconds)));
            artists = Wire.Names(videos.Select(v => v.Artist));
            series = Wire.Names(videos.Select(v => v.Series));
        }

        /// <summary>The songs of a music container (album, artist, genre or playlist), or null when the ID is none of them.</summary>
        private static List<SongInfo> SongsOf(PhoneFolder phone, uint id)
        {
            MusicGroup group = Group(phone.MusicAlbums, id) ?? Group(phone.Artists, id) ?? Group(phone.Genres, id);
            if (group != null)
            {
                return group.Songs;
            }
            PlaylistInfo playlist = ById(phone.Playlists, id, p => p.Id);
            return playlist != null ? phone.PlaylistSongs(playlist) : null;
        }

        /// <summary>0 = all songs in the phone's order; otherwise the songs of an album, artist, genre or playlist.</summary>
        public void GetZMusicSongIds(uint parentId, out string ids)
        {
            PhoneFolder phone = PhoneFolder.Load();
            List<SongInfo> songs = parentId == 0 ? phone.Songs : SongsOf(phone, parentId);
            ids = Wire.Ids((songs ?? new List<SongInfo>()).Select(s => s.Id));
        }

        public void GetZMusicSongs(string ids, int count, out string titles, out string albums, out string artists, out string lengths)
        {
            List<SongInfo> songs = Lookup(ids, PhoneFolder.Load().Song);
            titles = Wire.Names(songs.Select(s => s != null ? s.Title : null));
            albums = Wire.Names(songs.Select(s => s != null ? s.Album : null));
            artists = Wire.Names(songs.Select(s => s != null ? s.Artist : null));
            lengths = Wire.Ids(songs.Select(s => s != null ? Milliseconds(s.Seconds) : 0));
        }

        /// <summary>0 = all albums; an artist or genre ID gives the albums holding its songs.</summary>
        public void GetZMusicAlbumIds(uint parentId, out string ids)
        {
            PhoneFolder phone = PhoneFolder.Load();
            IEnumerable<MusicGroup> albums = phone.MusicAlbums;
            if (parentId != 0)
            {
                List<SongInfo> songs = Group(phone.MusicAlbums, parentId) == null ? SongsOf(phone, parentId) : null;
                albums = albums.Where(a => songs != null && a.Songs.Any(s => songs.Contains(s)));
            }
            ids = Wire.Ids(albums.Select(a => a.Id));
        }

        /// <summary>The phone folder holds no album dates: they come back as 0 (no date).</summary>
        public void GetZMusicAlbums(string ids, int count, out string albums, out string artists, out string dates)
        {
            List<MusicGroup> all = PhoneFolder.Load().MusicAlbums;
            List<MusicGroup> found = Lookup(ids, id => Group(all, id));
            albums = Wire.Names(found.Select(a => a != null ? a.Name : null));
            artists = Wire.Names(found.Select(a => a != null ? a.Artist : null));
            dates = Wire.Longs(found.Select(a => 0L));
        }

        public void GetZMusicArtistIds(out string ids)
        {
            ids = Wire.Ids(PhoneFolder.Load().Artists.Select(a => a.Id));
        }

        public void GetZMusicArtists(string ids, int count, out string artists)
        {
            artists = GroupNames(PhoneFolder.Load().Artists, ids);
        }

        public void GetZMusicGenreIds(out string ids)
        {
            ids = Wire.Ids(PhoneFolder.Load().Genres.Select(g => g.Id));
        }

        public void GetZMusicGenres(string ids, int count, out string genres)
        {
            genres = GroupNames(PhoneFolder.Load().Genres, ids);
        }

        private static string GroupNames(List<MusicGroup> groups, string ids)
        {
            return Wire.Names(Lookup(ids, id => Group(groups, id)).Select(g => g != null ? g.Name : null));
        }

        public void GetZMusicPlaylistIds(out string ids)
        {
            ids = Wire.Ids(PhoneFolder.Load().Playlists.Select(p => p.Id));
        }

        /// <summary>songCounts: songs found on the phone; lengths: their total in ms.</summary>
        public void GetZMusicPlaylists(string ids, int count, out string names, out string songCounts, out string lengths)
        {
            PhoneFolder phone = PhoneFolder.Load();
            List<PlaylistInfo> playlists = Lookup(ids, id => ById(phone.Playlists, id, p => p.Id));
            List<List<SongInfo>> songs = playlists.Select(p => p != null ? phone.PlaylistSongs(p) : new List<SongInfo>()).ToList();
            names = Wire.Names(playlists.Select(p => p != null ? p.Name : null));
            songCounts = Wire.Ids(songs.Select(s => (uint)s.Count));
            lengths = Wire.Ids(songs.Select(list => list.Aggregate(0u, (total, s) => total + Milliseconds(s.Seconds))));
        }

        private static byte[] ArtOf(PhoneFolder phone, IEnumerable<SongInfo> songs)
        {
            foreach (SongInfo song in songs)
            {
                string file;
                if (song.Album != null && phone.AlbumArt != null && phone.AlbumArt.TryGetValue(song.Album, out file))
                {
                    byte[] art = phone.ReadFile(file);
                    if (art != null)
                    {
                        return art;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A picture's JPEG, a video's thumbnail, a song's (or music container's) album art, a picture album's
        /// first picture; "" when there is none. Every size gets the file as it is. Unknown IDs: ArgumentException.
        /// </summary>
        public void GetImage(uint mediaId, ArtSize size, out string data)
        {
            PhoneFolder phone = PhoneFolder.Load();
            PictureInfo picture = phone.Picture(mediaId);
            VideoInfo video = phone.Video(mediaId);
            SongInfo song = phone.Song(mediaId);
            AlbumInfo album = ById(phone.PictureAlbums, mediaId, a => a.Id);
            List<SongInfo> songs = SongsOf(phone, mediaId);
            byte[] bytes;
            if (picture != null)
            {
                bytes = phone.ReadFile(picture.File);
            }
            else if (video != null)
            {
                bytes = phone.ReadFile(video.Thumbnail);
            }
            else if (song != null)
            {
                bytes = ArtOf(phone, new SongInfo[] { song });
            }
            else if (album != null)
            {
                bytes = album.Pictures.Count > 0 ? phone.ReadFile(album.Pictures[0].File) : null;
            }
            else if (songs != null)
            {
                bytes = ArtOf(phone, songs);
            }
            else
            {
                throw new ArgumentException("No media item " + mediaId + " on the phone.", "mediaId");
            }
            data = Wire.Bytes(bytes);
        }

        #endregion

        #region Wi-Fi and the local media server

        /// <summary>The SSID of the phone's Wi-Fi network and its BSSID; both null when it is on none.</summary>
        private static string WifiSsid(PhoneFolder phone, out string bssid)
        {
            bool on = phone.Wifi != null && !String.IsNullOrEmpty(phone.Wifi.Ssid);
            bssid = on ? phone.Wifi.Bssid : null;
            return on ? phone.Wifi.Ssid : null;
        }

        public int GetConnectedWifiEx(out string ssid, out string bssid)
        {
            ssid = WifiSsid(PhoneFolder.Load(), out bssid);
            return 0;
        }

        /// <summary>Whether the phone's network is allowed: by BSSID when both sides have one, else by SSID.</summary>
        private bool IsAllowed(PhoneFolder phone)
        {
            string bssid;
            string ssid = WifiSsid(phone, out bssid);
            return ssid != null && AllowedNetworks.Any(n => !String.IsNullOrEmpty(n.Bssid) && !String.IsNullOrEmpty(bssid)
                ? String.Equals(n.Bssid, bssid, StringComparison.OrdinalIgnoreCase)
                : n.Ssid == ssid);
        }

        private void SetServer(bool run, string ssid)
        {
            ServerRunning = run;
            ServerSsid = run ? ssid : null;
            Console.WriteLine(run ? "local server: running on " + ssid : "local server: stopped");
        }

        public int LocalServerGetStatus(out bool running)
        {
            lock (Sync)
            {
                running = ServerRunning;
            }
            return 0;
        }

        public int LocalServerIsCurrentNetworkAllowed(out bool allowed)
        {
            PhoneFolder phone = PhoneFolder.Load();
            lock (Sync)
            {
                allowed = IsAllowed(phone);
            }
            return 0;
        }

        /// <summary>names: the allowed networks' SSIDs, joined by U+FDD0.</summary>
        public int LocalServerGetAllowedNetworkList(out uint count, out string names)
        {
            lock (Sync)
            {
                count = (uint)AllowedNetworks.Count;
                names = Wire.Names(AllowedNetworks.Select(n => n.Ssid));
            }
            return 0;
        }

        public void LocalServerAddAllowedNetwork(string ssid, string bssid)
        {
            if (String.IsNullOrEmpty(ssid))
            {
                throw new ArgumentException("A network needs an SSID.", "ssid");
            }
            lock (Sync)
            {
                if (!AllowedNetworks.Any(n => n.Ssid == ssid && n.Bssid == bssid))
                {
                    WifiInfo network = new WifiInfo();
                    network.Ssid = ssid;
                    network.Bssid = bssid;
                    AllowedNetworks.Add(network);
                }
            }
        }

        /// <summary>index = the position in the allowed list; a running server stops when its network is no longer allowed.</summary>
        public int LocalServerRemoveAllowedNetwork(uint index)
        {
            PhoneFolder phone = PhoneFolder.Load();
            lock (Sync)
            {
                if (index >= AllowedNetworks.Count)
                {
                    throw new ArgumentException("No allowed network at " + index + ".", "index");
                }
                AllowedNetworks.RemoveAt((int)index);
                if (ServerRunning && !IsAllowed(phone))
                {
                    SetServer(false, null);
                }
            }
            return 0;
        }

        /// <summary>Runs only on an allowed network (COMException otherwise).</summary>
        public void LocalServerStart()
        {
            PhoneFolder phone = PhoneFolder.Load();
            lock (Sync)
            {
                if (!IsAllowed(phone))
                {
                    throw Failure("The current network is not allowed for sharing.");
                }
                if (!ServerRunning)
                {
                    string bssid;
                    SetServer(true, WifiSsid(phone, out bssid));
                }
            }
        }

        public int LocalServerStop()
        {
            lock (Sync)
            {
                if (ServerRunning)
                {
                    SetServer(false, null);
                }
            }
            return 0;
        }

        #endregion

        #region Remote media servers: the phone folder lists none

        public void SetSelectedDMS(string udn)
        {
            throw Failure("No media server " + udn + " on the network.");
        }

        public void RemoteDMSGetSearchCapabilities(out string capabilities)
        {
            throw Failure("No media server is selected.");
        }

        public void RemoteDMSGetSortCapabilities(out string capabilities)
        {
            throw Failure("No media server is selected.");
        }

        public void RemoteDMSBrowse(string objectId, string browseFlag, string filter, uint startingIndex, uint requestedCount, string sortCriteria, out string result, out uint numberReturned, out uint totalMatches, out uint updateId)
        {
            throw Failure("No media server is selected.");
        }

        public void GetRemoteObjectInfo(string objectId, out uint childCount, out string dirtyFlag, out string id, out string parentId, out string restricted, out string title, out string objectClass)
        {
            throw Failure("No media server is selected.");
        }

        public void GetRemoteAdditionalObjectInfo(string objectId, out string author, out string genre, out string description)
        {
            throw Failure("No media server is selected.");
        }

        #endregion
    }

    /// <summary>The engine's string packing (the formats the app's MediaComConverters decodes).</summary>
    internal static class Wire
    {
        /// <summary>Each value in that many UTF-16 units, low first.</summary>
        private static string Units(IEnumerable<long> values, int units)
        {
            StringBuilder builder = new StringBuilder();
            foreach (long v in values)
            {
                for (int i = 0; i < units; i++)
                {
                    builder.Append((char)((v >> (16 * i)) & 0xFFFF));
                }
            }
            return builder.ToString();
        }

        public static string Ids(IEnumerable<uint> values)
        {
            return Units(values.Select(v => (long)v), 2);
        }

        public static string Shorts(IEnumerable<ushort> values)
        {
            return Units(values.Select(v => (long)v), 1);
        }

        public static string Longs(IEnumerable<long> values)
        {
            return Units(values, 4);
        }

        public static uint[] ParseIds(string s)
        {
            s = s ?? "";
            uint[] values = new uint[s.Length / 2];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = (uint)s[2 * i] | ((uint)s[2 * i + 1] << 16);
            }
            return values;
        }

        /// <summary>Joined by U+FDD0; null is "".</summary>
        public static string Names(IEnumerable<string> names)
        {
            return String.Join("\uFDD0", names.Select(n => n ?? ""));
        }

        /// <summary>Two bytes per unit, low byte first; an odd last byte sits alone in the last unit.</summary>
        public static string Bytes(byte[] bytes)
        {
            bytes = bytes ?? new byte[0];
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < bytes.Length; i += 2)
            {
                int high = i + 1 < bytes.Length ? bytes[i + 1] : 0;
                builder.Append((char)(bytes[i] | (high << 8)));
            }
            return builder.ToString();
        }

        public static byte[] ParseBytes(string s, uint length)
        {
            s = s ?? "";
            byte[] bytes = new byte[(int)Math.Min(length, (uint)s.Length * 2)];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte)(i % 2 == 0 ? s[i / 2] & 0xFF : s[i / 2] >> 8);
            }
            return bytes;
        }
    }
}
