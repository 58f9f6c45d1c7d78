/*
 * Base for music list view models, with two static helpers over an XnaMusicLibrary. NotExistYet
 * tells whether a song is the first in the list to carry its artist, album, genre or playlist, by
 * scanning the songs before it, so callers can build grouping lists without duplicates.
 * SortSongsAlbumly reorders songs into the track order of the first song's album.
 */
using System;
using System.Windows.Controls;
using DlnaApplication.Utils;
using DlnaApplication.Model;

namespace DlnaApplication.ViewModel.Classes
{
    public abstract class MusicListViewModel : MediaListViewModel
    {
        public MusicListViewModel(Page parent) : base(parent)
        {
        }

        protected static bool NotExistYet(MediaLibraryBase.LibType key, XnaMusicItem song, XnaMusicLibrary songs)
        {
            var isNew = true;
            // The song's position bounds the backward scan, so each call can cost one comparison
            // per earlier song.
            var index = songs.IndexOf(song);
            switch (key)
            {
                case MediaLibraryBase.LibType.ArtistMusic:
                    // The first song, or any song without an artist, is new only with a non-empty
                    // artist name; a null artist leaves isNew false, which also skips the loop
                    // below that reads Artist.Name.
                    if (index == 0 || song.music.Album.Artist == null)
                    {
                        isNew = song.music.Album.Artist != null && song.music.Album.Artist.Name.Length > 0;
                    }

                    // Artist list should not have duplicates
                    while (index > 0 && isNew)
                    {
                        var earlierArtist = ((XnaMusicItem)songs[--index]).music.Album.Artist;
                        isNew = earlierArtist == null || song.music.Album.Artist.Name != earlierArtist.Name;
                    }
                    break;
                case MediaLibraryBase.LibType.AlbumMusic:
                    // The null/empty check covers only the first song; later ones rely on the
                    // backward comparison alone, so albums [A, B, A] give true, true, false.
                    if (index == 0)
                    {
                        isNew = song.Album != null && song.Album.Length > 0;
                    }

                    // AlbumMusic list should not have duplicates
                    while (index > 0 && isNew)
                    {
                        isNew = song.Album != ((XnaMusicItem)songs[--index]).Album;
                    }
                    break;
                case MediaLibraryBase.LibType.GenreMusic:
                    if (index == 0)
                    {
                        isNew = song.Genre != null && song.Genre.Length > 0;
                    }

                    // Genre list should not have duplicates
                    while (index > 0 && isNew)
                    {
                        isNew = song.Genre != ((XnaMusicItem)songs[--index]).Genre;
                    }
                    break;
                case MediaLibraryBase.LibType.MusicPlaylists:
                    if (index == 0)
                    {
                        isNew = song.Playlist != null && song.Playlist.Length > 0;
                    }

                    // Playlist list should not have duplicates
                    while (index > 0 && isNew)
                    {
                        isNew = song.Playlist != ((XnaMusicItem)songs[--index]).Playlist;
                    }
                    break;
                // Artist-album lists, like any unlisted key, always count the song as new.
                case MediaLibraryBase.LibType.ArtistAlbumMusic:
                    break;
            }

            return isNew;
        }

        protected static void SortSongsAlbumly(XnaMusicLibrary songs)
        {
            if (songs.Count > 1)
            {
                var album = ((XnaMusicItem)songs[0]).music.Album;

                for (var i = 0; i < album.Songs.Count; i++)
                {
                    var exist = false;
                    var j = 0;
                    foreach (XnaMusicItem it in songs)
                    {
                        // Matching is by title only, so with repeated titles only the first match
                        // moves.
                        if (it.Title == album.Songs[i].Name)
                        {
                            exist = true;
                            break;
                        }
                        j++;
                    }

                    // For songs [C, A, B] and album order A, B, C: i=0 moves A to give [A, C, B],
                    // i=1 moves B to give [A, B, C], and C is already in place.
                    if (exist && i != j)
                    {
                        try
                        {
                            var song = songs[j];
                            songs.RemoveAt(j);
                            songs.Insert(Math.Min(i, songs.Count), song); // the list may hold only some of the album's songs
                        }
                        catch (ArgumentOutOfRangeException ex)
                        {
                            DebugUtils.printExceptionToTrace("MusicAlbumViewModel::SortSongsAlbumly", ex);
                            // A failed move is traced and ends the sort, leaving the list partly
                            // ordered.
                            break;
                        }
                    }
                }
            }
        }
    }
}
