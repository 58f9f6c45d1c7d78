// Stand-in for XNA's Microsoft.Xna.Framework.Media.MediaLibrary: the phone's pictures and music, read from the
// phone folder (PhoneStandIn.PhoneFolder) when the library is created, in the folder's order.
using System;
using System.Collections.Generic;
using System.Linq;
using PhoneStandIn;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class MediaLibrary : IDisposable
    {
        private readonly PhoneFolder phone;
        private PictureCollection pictures;
        private PictureAlbum rootPictureAlbum;
        private SongCollection songs;
        private PlaylistCollection playlists;
        private Dictionary<string, Album> albums;

        public MediaLibrary()
        {
            phone = PhoneFolder.Load();
        }

        /// <summary>All pictures of all albums.</summary>
        public PictureCollection Pictures
        {
            get
            {
                lock (this)
                {
                    if (pictures == null)
                    {
                        List<Picture> list = new List<Picture>();
                        foreach (PictureAlbum album in RootPictureAlbum.Albums)
                        {
                            list.AddRange(album.Pictures);
                        }
                        pictures = new PictureCollection(list);
                    }
                    return pictures;
                }
            }
        }

        /// <summary>The root album (no name, no parent); its albums are the phone folder's picture albums.</summary>
        public PictureAlbum RootPictureAlbum
        {
            get
            {
                lock (this)
                {
                    if (rootPictureAlbum == null)
                    {
                        rootPictureAlbum = new PictureAlbum(phone, "", null, new List<AlbumInfo>(phone.PictureAlbums), new List<PictureInfo>());
                    }
                    return rootPictureAlbum;
                }
            }
        }

        public SongCollection Songs
        {
            get
            {
                lock (this)
                {
                    if (songs == null)
                    {
                        LoadMusic();
                    }
                    return songs;
                }
            }
        }

        public PlaylistCollection Playlists
        {
            get
            {
                lock (this)
                {
                    if (playlists == null)
                    {
                        SongCollection all = Songs;
                        List<Playlist> list = new List<Playlist>();
                        foreach (PlaylistInfo info in phone.Playlists)
                        {
                            List<Song> playlistSongs = new List<Song>();
                            foreach (SongInfo song in phone.PlaylistSongs(info))
                            {
                                playlistSongs.Add(all.FirstOrDefault(s => s.Id == song.Id));
                            }
                            list.Add(new Playlist(info.Name, new SongCollection(playlistSongs)));
                        }
                        playlists = new PlaylistCollection(list);
                    }
                    return playlists;
                }
            }
        }

        /// <summary>The picture the Pictures hub handed over with this token (PictureInfo.Token).</summary>
        public Picture GetPictureFromToken(string token)
        {
            foreach (Picture picture in Pictures)
            {
                if (picture.Info.Token == token)
                {
                    return picture;
                }
            }
            throw new ArgumentException("No picture has the token " + token + ".", "token");
        }

        public void Dispose()
        {
        }

        private void LoadMusic()
        {
            albums = new Dictionary<string, Album>();
            List<Song> list = new List<Song>();
            foreach (MusicGroup group in phone.MusicAlbums)
            {
                albums[group.Name] = new Album(phone, group.Name, group.Artist);
            }
            foreach (SongInfo info in phone.Songs)
            {
                list.Add(new Song(info, albums[info.Album ?? ""]));
            }
            foreach (Album album in albums.Values)
            {
                album.SetSongs(list.FindAll(s => s.Album == album));
            }
            songs = new SongCollection(list);
        }
    }
}
