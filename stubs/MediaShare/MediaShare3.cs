// Stand-in for comediashare.dll's MediaShare3 object, the phone's DLNA engine: it reads the phone's media
// database, Wi-Fi and the renderers on the network from the phone folder (PhoneStandIn.PhoneFolder, re-read
// on each call and watched every 200 ms), drives the selected renderer (Renderer.cs), keeps the local media
// server's state, and calls the app back on its own background thread. One engine lives at a time: creating
// a new one shuts the previous one down, and the read-only view MediaSharing.Renderers (Renderer.cs) follows
// the newest.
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
        public static bool Initialized { get; private set; }

        public static void Initialize()
        {
            Initialized = true;
        }
    }

    public class MediaShare3 : IMediaShare3
    {
        public const uint ExternalItemId = 0xFFFFFFFF;
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);
        private const int SurveyMilliseconds = 200;

        private static readonly object CurrentLock = new object();
        private static MediaShare3 current;

        internal readonly object Sync = new object();
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private Thread thread;
        private bool alive;

        private IMSDSyncUpdateCallback syncCallback;
        private IMSDDiscoveryUpdateCallback deviceCallback;
        private IMSDDiscoveryUpdateCallback serverCallback;
        private IMSDPlaybackUpdateCallback playbackCallback;
        private int callbacksDelivered;

        private List<RendererInfo> present = new List<RendererInfo>();
        private bool syncActive;
        private Renderer renderer;

        private bool serverRunning;
        private string serverSsid;
        private readonly List<WifiInfo> allowedNetworks = new List<WifiInfo>();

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
                    throw new COMException("The media sharing driver is not installed.", REGDB_E_CLASSNOTREG);
                }
                syncActive = phone.ZuneSync;
                Survey(phone);
                current = this;
            }
            StartThread();
        }

        /// <summary>The engine the view (Renderers) shows, or null.</summary>
        internal static MediaShare3 Current
        {
            get { lock (CurrentLock) { return current; } }
        }

        internal Renderer SelectedRenderer
        {
            get { return renderer; }
        }

        internal bool ServerRunning
        {
            get { return serverRunning; }
        }

        internal string ServerSsid
        {
            get { return serverSsid; }
        }

        internal string[] AllowedNetworkNames
        {
            get { return allowedNetworks.Select(n => n.Ssid).ToArray(); }
        }

        internal string[] PresentRenderers
        {
            get { return present.Select(r => r.Udn).ToArray(); }
        }

        internal int CallbacksDelivered
        {
            get { return callbacksDelivered; }
        }

        internal static COMException Failure(string message)
        {
            return new COMException(message, E_FAIL);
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
                serverCallback = null;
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
                if (renderer != null)
                {
                    renderer.Drop();
                    renderer = null;
                }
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
                    if (renderer != null)
                    {
                        renderer.Tick();
                    }
                }
                if (DateTime.UtcNow >= nextSurvey)
                {
                    nextSurvey = DateTime.UtcNow.AddMilliseconds(SurveyMilliseconds);
                    PhoneFolder phone = null;
                    try
                    {
                        phone = PhoneFolder.Load();
                    }
                    catch (Exception)
                    {
                        // phone.json is being written or is gone for a moment: look again next time.
                    }
                    if (phone != null)
                    {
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
        }

        /// <summary>Runs the action on the engine thread.</summary>
        internal void Post(Action action)
        {
            work.Add(action);
        }

        /// <summary>Queues a callback; it is delivered only if that callback is still the registered one.</summary>
        private void PostCallback<T>(T callback, Func<T> registered, Action<T> call) where T : class
        {
            if (callback != null)
            {
                Post(delegate
                {
                    lock (Sync)
                    {
                        if (registered() != callback)
                        {
                            return;
                        }
                    }
                    Deliver(delegate { call(callback); });
                });
            }
        }

        internal void PostPlayback(Action<IMSDPlaybackUpdateCallback> call)
        {
            PostCallback(playbackCallback, delegate { return playbackCallback; }, call);
        }

        private void PostDevice(Action<IMSDDiscoveryUpdateCallback> call)
        {
            PostCallback(deviceCallback, delegate { return deviceCallback; }, call);
        }

        private void PostSync(bool active)
        {
            PostCallback(syncCallback, delegate { return syncCallback; }, delegate(IMSDSyncUpdateCallback cb) { cb.SyncStateChanged(active); });
        }

        private void Deliver(Action call)
        {
            Interlocked.Increment(ref callbacksDelivered);
            call();
        }

        /// <summary>Compares a reading of the phone folder with what the engine saw last and reports the changes.</summary>
        private void Survey(PhoneFolder phone)
        {
            string ssid = WifiSsid(phone);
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

            foreach (RendererInfo old in present)
            {
                string udn = old.Udn;
                if (!now.Any(n => n.Udn == udn))
                {
                    PostDevice(delegate(IMSDDiscoveryUpdateCallback cb) { cb.DeviceRemoved(udn); });
                    if (renderer != null && renderer.Udn == udn)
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
                if (!present.Any(o => o.Udn == udn))
                {
                    PostDevice(delegate(IMSDDiscoveryUpdateCallback cb) { cb.DeviceAdded(udn, name); });
                }
            }
            present = now;

            if (phone.ZuneSync != syncActive)
            {
                syncActive = phone.ZuneSync;
                PostSync(syncActive);
            }

            if (serverRunning && !IsAllowed(ssid, WifiBssid(phone)))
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
                syncActive = PhoneFolder.Load().ZuneSync;
                active = syncActive;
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
                foreach (RendererInfo r in present)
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
            lock (Sync)
            {
                serverCallback = callback;
            }
        }

        #endregion

        #region Renderer selection and control

        public void GetSelectedDMR(out string udn, out string friendlyName)
        {
            lock (Sync)
            {
                udn = renderer != null ? renderer.Udn : null;
                friendlyName = renderer != null ? renderer.Name : null;
            }
        }

        public void SetSelectedDMR(string udn)
        {
            if (udn != null)
            {
                // Reaching a renderer over the network takes the engine a moment: the app shows "connecting" meanwhile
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
                RendererInfo found = present.FirstOrDefault(r => r.Udn == udn);
                if (found == null)
                {
                    throw new FileNotFoundException("No renderer " + udn + " on the network.", udn);
                }
                if (renderer != null && renderer.Udn == udn)
                {
                    return;
                }
                Deselect();
                renderer = new Renderer(this, found.Udn, String.IsNullOrEmpty(found.Name) ? found.Udn : found.Name);
                Console.WriteLine("renderer " + renderer.Name + ": connected");
            }
        }

        private void Deselect()
        {
            if (renderer != null)
            {
                renderer.Drop();
                Console.WriteLine("renderer " + renderer.Name + ": disconnected");
                renderer = null;
            }
        }

        private Renderer Selected()
        {
            if (renderer == null)
            {
                throw Failure("No renderer is selected.");
            }
            return renderer;
        }

        public void GetRenderState(out uint state)
        {
            lock (Sync)
            {
                state = renderer != null ? renderer.State : 0;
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
            RendererItem item = new RendererItem();
            item.Id = mediaId;
            if (phone.Picture(mediaId) != null)
            {
                item.Kind = MediaType.Photo;
            }
            else if (phone.Song(mediaId) != null)
            {
                item.Kind = MediaType.Music;
                item.LengthMs = Milliseconds(phone.Song(mediaId).Seconds);
            }
            else if (phone.Video(mediaId) != null)
            {
                item.Kind = MediaType.Video;
                item.LengthMs = Milliseconds(phone.Video(mediaId).Seconds);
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
            item.Id = ExternalItemId;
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

        private static uint[] ParseIds(string ids)
        {
            return Wire.ParseIds(ids);
        }

        /// <summary>Song and video lengths the way XNA's Duration.TotalMilliseconds gives them.</summary>
        internal static uint Milliseconds(double seconds)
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
                AlbumInfo album = phone.PictureAlbums.FirstOrDefault(a => a.Id == albumId);
                pictures = album != null ? album.Pictures : new List<PictureInfo>();
            }
            ids = Wire.Ids(pictures.Select(p => p.Id));
        }

        /// <summary>The root (0) holds the folder's albums; albums hold no sub-albums.</summary>
        public void GetZPhotoAlbumIds(uint albumId, out string ids)
        {
            PhoneFolder phone = PhoneFolder.Load();
            ids = albumId == 0 ? Wire.Ids(phone.PictureAlbums.Select(a => a.Id)) : "";
        }

        /// <summary>Special albums come back as their GUID names. The count is not used (callers disagree on it).</summary>
        public void GetZPhotoAlbums(string ids, int count, out string names)
        {
            PhoneFolder phone = PhoneFolder.Load();
            List<string> list = new List<string>();
            foreach (uint id in ParseIds(ids))
            {
                AlbumInfo album = phone.PictureAlbums.FirstOrDefault(a => a.Id == id);
                list.Add(album == null ? "" : (album.SpecialGuid ?? album.Name));
            }
            names = Wire.Names(list);
        }

        public void GetZPhotos(string ids, int count, out string names, out string dates)
        {
            PhoneFolder phone = PhoneFolder.Load();
            List<string> nameList = new List<string>();
            List<long> dateList = new List<long>();
            foreach (uint id in ParseIds(ids))
            {
                PictureInfo picture = phone.Picture(id);
                nameList.Add(picture != null ? picture.Name : "");
                dateList.Add(picture != null ? FileTime(picture.Date) : 0);
            }
            names = Wire.Names(nameList);
            dates = Wire.Longs(dateList);
        }

        public void GetZPhotoFavoriteIds(out string ids)
        {
            ids = Wire.Ids(PhoneFolder.Load().AllPictures.Where(p => p.Favorite).Select(p => p.Id));
        }

        internal static VideoType KindOf(VideoInfo video)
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
            PhoneFolder phone = PhoneFolder.Load();
            IEnumerable<VideoInfo> videos = phone.Videos.Where(v => albumId == 0 && (type == VideoType.All || KindOf(v) == type));
            ids = Wire.Ids(videos.OrderBy(v => v.Date).Select(v => v.Id));
        }

        /// <summary>attributes: the VideoType code; dates: the video's date as FILETIME; lengths in ms.</summary>
        public void GetZVideos(string ids, int count, out string attributes, out string names, out string dates, out string lengths, out string artists, out string series)
        {
            PhoneFolder phone = PhoneFolder.Load();
            List<ushort> kinds = new List<ushort>();
            List<string> nameList = new List<string>(), artistList = new List<string>(), seriesList = new List<string>();
            List<long> dateList = new List<long>();
            List<uint> lengthList = new List<uint>();
            foreach (uint id in ParseIds(ids))
            {
                VideoInfo video = phone.Video(id);
                if (video == null)
                {
                    throw Failure("No video " + id + " on the phone.");
                }
                kinds.Add((ushort)KindOf(video));
                nameList.Add(video.Name);
                dateList.Add(FileTime(video.Date));
                lengthList.Add(Milliseconds(video.Seconds));
                artistList.Add(video.Artist);
                seriesList.Add(video.Series);
            }
            attributes = Wire.Shorts(kinds);
            names = Wire.Names(nameList);
            dates = Wire.Longs(dateList);
            lengths = Wire.Ids(lengthList);
            artists = Wire.Names(artistList);
            series = Wire.Names(seriesList);
        }

        /// <summary>The songs of a music container (album, artist, genre or playlist), or null when the ID is none of them.</summary>
        private static List<SongInfo> SongsOf(PhoneFolder phone, uint id)
        {
            foreach (List<MusicGroup> groups in new List<MusicGroup>[] { phone.MusicAlbums, phone.Artists, phone.Genres })
            {
                MusicGroup group = groups.FirstOrDefault(g => g.Id == id);
                if (group != null)
                {
                    return group.Songs;
                }
            }
            PlaylistInfo playlist = phone.Playlists.FirstOrDefault(p => p.Id == id);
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
            PhoneFolder phone = PhoneFolder.Load();
            List<string> titleList = new List<string>(), albumList = new List<string>(), artistList = new List<string>();
            List<uint> lengthList = new List<uint>();
            foreach (uint id in ParseIds(ids))
            {
                SongInfo song = phone.Song(id);
                titleList.Add(song != null ? song.Title : "");
                albumList.Add(song != null ? song.Album : "");
                artistList.Add(song != null ? song.Artist : "");
                lengthList.Add(song != null ? Milliseconds(song.Seconds) : 0);
            }
            titles = Wire.Names(titleList);
            albums = Wire.Names(albumList);
            artists = Wire.Names(artistList);
            lengths = Wire.Ids(lengthList);
        }

        /// <summary>0 = all albums; an artist or genre ID gives the albums holding its songs.</summary>
        public void GetZMusicAlbumIds(uint parentId, out string ids)
        {
            PhoneFolder phone = PhoneFolder.Load();
            List<MusicGroup> albums = phone.MusicAlbums;
            IEnumerable<MusicGroup> result = albums;
            if (parentId != 0)
            {
                List<SongInfo> songs = SongsOf(phone, parentId);
                if (songs == null || albums.Any(a => a.Id == parentId))
                {
                    songs = new List<SongInfo>();
                }
                result = albums.Where(a => a.Songs.Any(s => songs.Contains(s)));
            }
            ids = Wire.Ids(result.Select(a => a.Id));
        }

        /// <summary>The phone folder holds no album dates: they come back as 0 (no date).</summary>
        public void GetZMusicAlbums(string ids, int count, out string albums, out string artists, out string dates)
        {
            List<MusicGroup> all = PhoneFolder.Load().MusicAlbums;
            List<string> albumList = new List<string>(), artistList = new List<string>();
            List<long> dateList = new List<long>();
            foreach (uint id in ParseIds(ids))
            {
                MusicGroup album = all.FirstOrDefault(a => a.Id == id);
                albumList.Add(album != null ? album.Name : "");
                artistList.Add(album != null ? album.Artist : "");
                dateList.Add(0);
            }
            albums = Wire.Names(albumList);
            artists = Wire.Names(artistList);
            dates = Wire.Longs(dateList);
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
            List<string> names = new List<string>();
            foreach (uint id in ParseIds(ids))
            {
                MusicGroup group = groups.FirstOrDefault(g => g.Id == id);
                names.Add(group != null ? group.Name : "");
            }
            return Wire.Names(names);
        }

        public void GetZMusicPlaylistIds(out string ids)
        {
            ids = Wire.Ids(PhoneFolder.Load().Playlists.Select(p => p.Id));
        }

        /// <summary>songCounts: songs found on the phone; lengths: their total in ms.</summary>
        public void GetZMusicPlaylists(string ids, int count, out string names, out string songCounts, out string lengths)
        {
            PhoneFolder phone = PhoneFolder.Load();
            List<string> nameList = new List<string>();
            List<uint> countList = new List<uint>(), lengthList = new List<uint>();
            foreach (uint id in ParseIds(ids))
            {
                PlaylistInfo playlist = phone.Playlists.FirstOrDefault(p => p.Id == id);
                List<SongInfo> songs = playlist != null ? phone.PlaylistSongs(playlist) : new List<SongInfo>();
                nameList.Add(playlist != null ? playlist.Name : "");
                countList.Add((uint)songs.Count);
                uint total = 0;
                foreach (SongInfo song in songs)
                {
                    total += Milliseconds(song.Seconds);
                }
                lengthList.Add(total);
            }
            names = Wire.Names(nameList);
            songCounts = Wire.Ids(countList);
            lengths = Wire.Ids(lengthList);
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
            byte[] bytes;
            PictureInfo picture = phone.Picture(mediaId);
            VideoInfo video = phone.Video(mediaId);
            SongInfo song = phone.Song(mediaId);
            AlbumInfo album = phone.PictureAlbums.FirstOrDefault(a => a.Id == mediaId);
            List<SongInfo> songs = SongsOf(phone, mediaId);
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

        private static string WifiSsid(PhoneFolder phone)
        {
            return phone.Wifi != null && !String.IsNullOrEmpty(phone.Wifi.Ssid) ? phone.Wifi.Ssid : null;
        }

        private static string WifiBssid(PhoneFolder phone)
        {
            return WifiSsid(phone) != null ? phone.Wifi.Bssid : null;
        }

        /// <summary>ssid (and bssid) are null when the phone is on no Wi-Fi network.</summary>
        public int GetConnectedWifiEx(out string ssid, out string bssid)
        {
            PhoneFolder phone = PhoneFolder.Load();
            ssid = WifiSsid(phone);
            bssid = WifiBssid(phone);
            return 0;
        }

        /// <summary>An allowed network matches by BSSID when both sides have one, else by SSID.</summary>
        private bool IsAllowed(string ssid, string bssid)
        {
            if (ssid == null)
            {
                return false;
            }
            foreach (WifiInfo network in allowedNetworks)
            {
                if (!String.IsNullOrEmpty(network.Bssid) && !String.IsNullOrEmpty(bssid))
                {
                    if (String.Equals(network.Bssid, bssid, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                else if (network.Ssid == ssid)
                {
                    return true;
                }
            }
            return false;
        }

        private void SetServer(bool run, string ssid)
        {
            serverRunning = run;
            serverSsid = run ? ssid : null;
            Console.WriteLine(run ? "local server: running on " + ssid : "local server: stopped");
        }

        public int LocalServerGetStatus(out bool running)
        {
            lock (Sync)
            {
                running = serverRunning;
            }
            return 0;
        }

        public int LocalServerIsCurrentNetworkAllowed(out bool allowed)
        {
            PhoneFolder phone = PhoneFolder.Load();
            lock (Sync)
            {
                allowed = IsAllowed(WifiSsid(phone), WifiBssid(phone));
            }
            return 0;
        }

        /// <summary>names: the allowed networks' SSIDs, joined by U+FDD0.</summary>
        public int LocalServerGetAllowedNetworkList(out uint count, out string names)
        {
            lock (Sync)
            {
                count = (uint)allowedNetworks.Count;
                names = Wire.Names(allowedNetworks.Select(n => n.Ssid));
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
                if (!allowedNetworks.Any(n => n.Ssid == ssid && n.Bssid == bssid))
                {
                    WifiInfo network = new WifiInfo();
                    network.Ssid = ssid;
                    network.Bssid = bssid;
                    allowedNetworks.Add(network);
                }
            }
        }

        /// <summary>index = the position in the allowed list; a running server stops when its network is no longer allowed.</summary>
        public int LocalServerRemoveAllowedNetwork(uint index)
        {
            PhoneFolder phone = PhoneFolder.Load();
            lock (Sync)
            {
                if (index >= allowedNetworks.Count)
                {
                    throw new ArgumentException("No allowed network at " + index + ".", "index");
                }
                allowedNetworks.RemoveAt((int)index);
                if (serverRunning && !IsAllowed(WifiSsid(phone), WifiBssid(phone)))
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
                string ssid = WifiSsid(phone);
                if (!IsAllowed(ssid, WifiBssid(phone)))
                {
                    throw Failure("The current network is not allowed for sharing.");
                }
                if (!serverRunning)
                {
                    SetServer(true, ssid);
                }
            }
        }

        public int LocalServerStop()
        {
            lock (Sync)
            {
                if (serverRunning)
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
        public const char Separator = '\uFDD0';

        public static string Ids(IEnumerable<uint> values)
        {
            StringBuilder builder = new StringBuilder();
            foreach (uint v in values)
            {
                builder.Append((char)(v & 0xFFFF));
                builder.Append((char)(v >> 16));
            }
            return builder.ToString();
        }

        public static uint[] ParseIds(string s)
        {
            if (s == null)
            {
                return new uint[0];
            }
            uint[] values = new uint[s.Length / 2];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = (uint)s[2 * i] | ((uint)s[2 * i + 1] << 16);
            }
            return values;
        }

        public static string Shorts(IEnumerable<ushort> values)
        {
            StringBuilder builder = new StringBuilder();
            foreach (ushort v in values)
            {
                builder.Append((char)v);
            }
            return builder.ToString();
        }

        public static string Longs(IEnumerable<long> values)
        {
            StringBuilder builder = new StringBuilder();
            foreach (long v in values)
            {
                for (int shift = 0; shift < 64; shift += 16)
                {
                    builder.Append((char)((v >> shift) & 0xFFFF));
                }
            }
            return builder.ToString();
        }

        public static string Names(IEnumerable<string> names)
        {
            return String.Join(Separator.ToString(), names.Select(n => n ?? ""));
        }

        /// <summary>Two bytes per unit, low byte first; an odd last byte sits alone in the last unit.</summary>
        public static string Bytes(byte[] bytes)
        {
            if (bytes == null)
            {
                return "";
            }
            StringBuilder builder = new StringBuilder((bytes.Length + 1) / 2);
            for (int i = 0; i < bytes.Length; i += 2)
            {
                int high = i + 1 < bytes.Length ? bytes[i + 1] : 0;
                builder.Append((char)(bytes[i] | (high << 8)));
            }
            return builder.ToString();
        }

        public static byte[] ParseBytes(string s, uint length)
        {
            if (s == null)
            {
                s = "";
            }
            int count = (int)Math.Min(length, (uint)s.Length * 2);
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++)
            {
                char c = s[i / 2];
                bytes[i] = (byte)(i % 2 == 0 ? c & 0xFF : c >> 8);
            }
            return bytes;
        }
    }
}
