/*
 * Lists music genres. LoadMediaIds fetches every genre id from the COM bridge, and
 * GetAlbumMetaInformation fetches the genre names for that id string and count.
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
    public class MusicGenresLibrary : MusicLibrary
    {
        public MusicGenresLibrary(uint albumMediaId, LoadMediaSchema schema =null)
            : base(albumMediaId, LibType.GenreMusic, schema)
        {
        }

        public override void LoadMediaIds()
        {
            try
            {
                MediaComBridge.mediaShareInterface.GetZMusicGenreIds(out mediaIdString);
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
                string outPlaylist;
                MediaComBridge.mediaShareInterface.GetZMusicGenres(mediaIdString, MediaIds.Length, out outPlaylist);
                // Genre names are stored in the inherited playlist array, so the base class sets
                // them as each item's Playlist. No key array is built, so Key keeps its empty
                // default.
                playlist = MediaComConverters.CleanNames(outPlaylist);
            }
            catch (COMException)
            { }
        }
    }
}
