// Stand-in: the phone's own data, read from one folder named by the PHONE_DIR environment variable.
// Every stand-in (XNA's media library, the engine, the network, isolated storage) reads it here, so all
// of them see the same media with the same IDs, names and dates. The folder holds phone.json and the
// files it names; the app's isolated storage is kept in its "isostore" sub-folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PhoneStandIn
{
    public class WifiInfo
    {
        [JsonPropertyName("ssid")] public string Ssid { get; set; }
        [JsonPropertyName("bssid")] public string Bssid { get; set; }
    }

    public class RendererInfo
    {
        [JsonPropertyName("udn")] public string Udn { get; set; }
        [JsonPropertyName("name")] public string Name { get; set; }
    }

    public class PictureInfo
    {
        [JsonPropertyName("name")] public string Name { get; set; }
        /// <summary>The JPEG file, relative to the phone folder.</summary>
        [JsonPropertyName("file")] public string File { get; set; }
        [JsonPropertyName("date")] public DateTime Date { get; set; }
        [JsonPropertyName("favorite")] public bool Favorite { get; set; }
        [JsonIgnore] public uint Id { get; internal set; }
        [JsonIgnore] public AlbumInfo Album { get; internal set; }
        /// <summary>The token the Pictures hub hands to the app for this picture.</summary>
        [JsonIgnore] public string Token { get { return "picture-" + Id; } }
    }

    public class AlbumInfo
    {
        [JsonPropertyName("name")] public string Name { get; set; }
        [JsonPropertyName("pictures")] public List<PictureInfo> Pictures { get; set; } = new List<PictureInfo>();
        [JsonIgnore] public uint Id { get; internal set; }

        /// <summary>The GUID the engine reports instead of the name for the phone's special albums, or null.</summary>
        [JsonIgnore]
        public string SpecialGuid
        {
            get
            {
                switch (Name)
                {
                    case "Camera Roll": return "{9ae241c6-e6cc-4080-a2ba-245e0f7c47c5}";
                    case "Saved Pictures": return "{1e544589-04c4-492f-87ca-294a52149279}";
                    case "Sample Pictures": return "{4915925E-FB2A-11DE-AE1C-DD6355D89593}";
                    default: return null;
                }
            }
        }
    }

    public class SongInfo
    {
        [JsonPropertyName("title")] public string Title { get; set; }
        [JsonPropertyName("artist")] public string Artist { get; set; }
        [JsonPropertyName("album")] public string Album { get; set; }
        [JsonPropertyName("genre")] public string Genre { get; set; }
        /// <summary>Length in seconds.</summary>
        [JsonPropertyName("seconds")] public double Seconds { get; set; }
        [JsonPropertyName("track")] public int Track { get; set; }
        [JsonIgnore] public uint Id { get; internal set; }
    }

    public class PlaylistInfo
    {
        [JsonPropertyName("name")] public string Name { get; set; }
        /// <summary>Song titles, in play order.</summary>
        [JsonPropertyName("songs")] public List<string> Songs { get; set; } = new List<string>();
        [JsonIgnore] public uint Id { get; internal set; }
    }

    public class VideoInfo
    {
        [JsonPropertyName("name")] public string Name { get; set; }
        /// <summary>Movie, TVEpisode, MusicVideo, Personal or Other.</summary>
        [JsonPropertyName("kind")] public string Kind { get; set; }
        [JsonPropertyName("seconds")] public double Seconds { get; set; }
        [JsonPropertyName("date")] public DateTime Date { get; set; }
        [JsonPropertyName("artist")] public string Artist { get; set; }
        [JsonPropertyName("series")] public string Series { get; set; }
        /// <summary>A JPEG thumbnail, relative to the phone folder, or null.</summary>
        [JsonPropertyName("thumbnail")] public string Thumbnail { get; set; }
        [JsonIgnore] public uint Id { get; internal set; }
    }

    /// <summary>A named music container (album, artist, genre) with its ID.</summary>
    public class MusicGroup
    {
        public uint Id { get; internal set; }
        public string Name { get; internal set; }
        public string Artist { get; internal set; }
        public List<SongInfo> Songs { get; internal set; }
    }

    /// <summary>One reading of the phone folder. IDs are given by position, so they stay the same between readings.</summary>
    public class PhoneFolder
    {
        public const string Variable = "PHONE_DIR";
        public const uint PictureAlbumBase = 10, PictureBase = 1000, SongBase = 20000, VideoBase = 30000,
            MusicAlbumBase = 40000, ArtistBase = 50000, GenreBase = 60000, PlaylistBase = 70000;

        [JsonPropertyName("wifi")] public WifiInfo Wifi { get; set; }
        [JsonPropertyName("renderers")] public List<RendererInfo> Renderers { get; set; } = new List<RendererInfo>();
        [JsonPropertyName("zuneSync")] public bool ZuneSync { get; set; }
        [JsonPropertyName("driverInstalled")] public bool DriverInstalled { get; set; } = true;
        [JsonPropertyName("pictureAlbums")] public List<AlbumInfo> PictureAlbums { get; set; } = new List<AlbumInfo>();
        [JsonPropertyName("songs")] public List<SongInfo> Songs { get; set; } = new List<SongInfo>();
        /// <summary>Album name to a JPEG file, relative to the phone folder.</summary>
        [JsonPropertyName("albumArt")] public Dictionary<string, string> AlbumArt { get; set; } = new Dictionary<string, string>();
        [JsonPropertyName("playlists")] public List<PlaylistInfo> Playlists { get; set; } = new List<PlaylistInfo>();
        [JsonPropertyName("videos")] public List<VideoInfo> Videos { get; set; } = new List<VideoInfo>();

        [JsonIgnore] public string Directory { get; private set; }

        /// <summary>The phone folder named by PHONE_DIR.</summary>
        public static string Path
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable(Variable);
                if (String.IsNullOrEmpty(dir))
                {
                    throw new InvalidOperationException("Set " + Variable + " to the phone's folder.");
                }
                return System.IO.Path.GetFullPath(dir);
            }
        }

        /// <summary>The folder that holds the app's isolated storage.</summary>
        public static string IsolatedStore
        {
            get
            {
                string dir = System.IO.Path.Combine(Path, "isostore");
                System.IO.Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>Reads phone.json now; the folder may change while the app runs.</summary>
        public static PhoneFolder Load()
        {
            string dir = Path;
            string file = System.IO.Path.Combine(dir, "phone.json");
            PhoneFolder phone;
            lock (typeof(PhoneFolder))
            {
                if (!File.Exists(file))
                {
                    throw new FileNotFoundException(Variable + " names " + dir + ", which holds no phone.json.", file);
                }
                phone = JsonSerializer.Deserialize<PhoneFolder>(File.ReadAllText(file));
            }
            phone.Directory = dir;
            phone.Number();
            return phone;
        }

        /// <summary>Writes phone.json back, as when the phone's network or media change.</summary>
        public void Save()
        {
            lock (typeof(PhoneFolder))
            {
                File.WriteAllText(System.IO.Path.Combine(Path, "phone.json"), JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        private void Number()
        {
            uint picture = 0;
            for (int i = 0; i < PictureAlbums.Count; i++)
            {
                PictureAlbums[i].Id = PictureAlbumBase + (uint)i;
                foreach (PictureInfo p in PictureAlbums[i].Pictures)
                {
                    p.Id = PictureBase + picture++;
                    p.Album = PictureAlbums[i];
                }
            }
            for (int i = 0; i < Songs.Count; i++) Songs[i].Id = SongBase + (uint)i;
            for (int i = 0; i < Videos.Count; i++) Videos[i].Id = VideoBase + (uint)i;
            for (int i = 0; i < Playlists.Count; i++) Playlists[i].Id = PlaylistBase + (uint)i;
        }

        public IEnumerable<PictureInfo> AllPictures
        {
            get { return PictureAlbums.SelectMany(a => a.Pictures); }
        }

        public PictureInfo Picture(uint id)
        {
            return AllPictures.FirstOrDefault(p => p.Id == id);
        }

        public SongInfo Song(uint id)
        {
            return Songs.FirstOrDefault(s => s.Id == id);
        }

        public VideoInfo Video(uint id)
        {
            return Videos.FirstOrDefault(v => v.Id == id);
        }

        /// <summary>Music albums in order of first appearance among the songs.</summary>
        public List<MusicGroup> MusicAlbums
        {
            get { return Group(s => s.Album, MusicAlbumBase); }
        }

        public List<MusicGroup> Artists
        {
            get { return Group(s => s.Artist, ArtistBase); }
        }

        public List<MusicGroup> Genres
        {
            get { return Group(s => s.Genre, GenreBase); }
        }

        private List<MusicGroup> Group(Func<SongInfo, string> key, uint idBase)
        {
            List<MusicGroup> groups = new List<MusicGroup>();
            foreach (SongInfo song in Songs)
            {
                string name = key(song) ?? "";
                MusicGroup group = groups.FirstOrDefault(g => g.Name == name);
                if (group == null)
                {
                    group = new MusicGroup { Id = idBase + (uint)groups.Count, Name = name, Artist = song.Artist, Songs = new List<SongInfo>() };
                    groups.Add(group);
                }
                group.Songs.Add(song);
            }
            return groups;
        }

        public List<SongInfo> PlaylistSongs(PlaylistInfo playlist)
        {
            return playlist.Songs.Select(t => Songs.FirstOrDefault(s => s.Title == t)).Where(s => s != null).ToList();
        }

        /// <summary>The bytes of a file of the phone folder, or null when there is none.</summary>
        public byte[] ReadFile(string relative)
        {
            if (String.IsNullOrEmpty(relative))
            {
                return null;
            }
            string file = System.IO.Path.Combine(Directory, relative);
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }
    }
}
