// Stand-in for XNA's Song, Album, Artist, Genre, Playlist, SongCollection and PlaylistCollection
// (Microsoft.Xna.Framework.Media) over the phone folder's songs, album art and playlists.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using PhoneStandIn;

namespace Microsoft.Xna.Framework.Media
{
    /// <summary>A song; songs of two libraries are equal when they are the same song of the phone folder.</summary>
    public sealed class Song
    {
        private readonly SongInfo info;

        internal Song(SongInfo info, Album album)
        {
            this.info = info;
            Album = album;
        }

        internal uint Id
        {
            get { return info.Id; }
        }

        public string Name
        {
            get { return info.Title; }
        }

        public Artist Artist
        {
            get { return new Artist(info.Artist); }
        }

        public Album Album { get; private set; }

        public Genre Genre
        {
            get { return new Genre(info.Genre); }
        }

        public TimeSpan Duration
        {
            get { return TimeSpan.FromSeconds(info.Seconds); }
        }

        /// <summary>
        /// Always false here. XNA reports true for a song under digital rights protection.
        /// </summary>
        public bool IsProtected
        {
            get { return false; }
        }

        public override bool Equals(object obj)
        {
            Song other = obj as Song;
            return other != null && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public static bool operator ==(Song first, Song second)
        {
            return Object.ReferenceEquals(first, null) ? Object.ReferenceEquals(second, null) : first.Equals(second);
        }

        public static bool operator !=(Song first, Song second)
        {
            return !(first == second);
        }
    }

    public sealed class Album
    {
        private readonly PhoneFolder phone;
        private readonly string artist;

        internal Album(PhoneFolder phone, string name, string artist)
        {
            this.phone = phone;
            this.artist = artist;
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>The artist of the album's first song.</summary>
        public Artist Artist
        {
            get { return new Artist(artist); }
        }

        public SongCollection Songs { get; private set; }

        /// <summary>True when the phone folder has an art file for this album.</summary>
        public bool HasArt
        {
            get { return ArtBytes() != null; }
        }

        /// <summary>A stream over the album art file, or null when there is none.</summary>
        public Stream GetThumbnail()
        {
            byte[] bytes = ArtBytes();
            return bytes == null ? null : new MemoryStream(bytes);
        }

        internal void SetSongs(List<Song> songs)
        {
            Songs = new SongCollection(songs);
        }

        private byte[] ArtBytes()
        {
            string file;
            return phone.AlbumArt != null && phone.AlbumArt.TryGetValue(Name, out file) ? phone.ReadFile(file) : null;
        }
    }

    /// <summary>An artist, known by name; artists with the same name are equal.</summary>
    public sealed class Artist
    {
        internal Artist(string name)
        {
            Name = name ?? "";
        }

        public string Name { get; private set; }

        public override bool Equals(object obj)
        {
            Artist other = obj as Artist;
            return other != null && other.Name == Name;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public static bool operator ==(Artist first, Artist second)
        {
            return Object.ReferenceEquals(first, null) ? Object.ReferenceEquals(second, null) : first.Equals(second);
        }

        public static bool operator !=(Artist first, Artist second)
        {
            return !(first == second);
        }
    }

    public sealed class Genre
    {
        internal Genre(string name)
        {
            Name = name ?? "";
        }

        public string Name { get; private set; }
    }

    public sealed class Playlist
    {
        internal Playlist(string name, SongCollection songs)
        {
            Name = name;
            Songs = songs;
        }

        public string Name { get; private set; }

        public SongCollection Songs { get; private set; }
    }

    public sealed class SongCollection : ReadOnlyCollection<Song>
    {
        internal SongCollection(IList<Song> songs) : base(songs)
        {
        }
    }

    public sealed class PlaylistCollection : ReadOnlyCollection<Playlist>
    {
        internal PlaylistCollection(IList<Playlist> playlists) : base(playlists)
        {
        }
    }
}
