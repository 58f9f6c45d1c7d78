/*
 * Lists playlists. LoadMediaIds fetches every playlist id from the COM bridge regardless of
 * albumMediaId. GetAlbumMetaInformation then fetches each playlist's name, song count and length
 * for that id list. The base class copies these into each item's Playlist, SongCount and Length.
 * No key array is built, so Key stays empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using DlnaApplication.Utils;
using System.Runtime.InteropServices;
using MediaSharing;

namespace DlnaApplication.Model
{
    public class MusicPlaylistLibrary : MusicLibrary
    {
        /// <summary>
        /// The base is given LibType.Music, the same type the plain song library uses.
        /// </summary>
        public MusicPlaylistLibrary(uint albumMediaId, LoadMediaSchema schema = null)
            : base(albumMediaId, LibType.Music, schema)
        {
        }

        public override void LoadMediaIds()
        {
            try
            {
                MediaComBridge.mediaShareInterface.GetZMusicPlaylistIds(out mediaIdString);
            }
            catch (COMException e)
            {
                DebugUtils.printExceptionToTrace("Unable to load music", e);
            }
            if (mediaIdString != null)
                MediaIds = MediaComConverters.StringToArrayUInt32(mediaIdString);
        }

        public override void GetAlbumMetaInformation()
        {
            try
            {
                string outPlaylistName;
                string outPlaylistSongCount;
                string outLength;
                MediaComBridge.mediaShareInterface.GetZMusicPlaylists(mediaIdString, MediaIds.Length, out outPlaylistName, out outPlaylistSongCount, out outLength);
                playlist = MediaComConverters.CleanNames(outPlaylistName);
                songcount = MediaComConverters.StringToArrayUInt32(outPlaylistSongCount);
                length = MediaComConverters.StringToArrayUInt32(outLength);
            }
            catch (COMException)
            { }
        }
    }
}
