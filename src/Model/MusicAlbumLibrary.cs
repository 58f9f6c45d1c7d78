/*
 * Loads the song IDs of one album through the media COM bridge, then the per-song artist, album
 * and publish-date lists, and builds a sort key from each album name. LoadMediaIds has to run
 * first, because GetAlbumMetaInformation reuses the id string and the length of MediaIds that it
 * leaves behind.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using DlnaApplication.Utils;
using System.Runtime.InteropServices;
using MediaSharing;

namespace DlnaApplication.Model
{
    public class MusicAlbumLibrary : MusicLibrary
    {
        public MusicAlbumLibrary(uint albumMediaId, LoadMediaSchema schema = null)
            : base(albumMediaId, LibType.AlbumMusic, schema)
        {
        }

        public override void LoadMediaIds()
        {
            try
            {
                MediaComBridge.mediaShareInterface.GetZMusicAlbumIds(albumMediaId, out mediaIdString);
            }
            catch (COMException e)
            {
                DebugUtils.printExceptionToTrace("Unable to load music", e);
            }
            // MediaIds is rebuilt only when mediaIdString is non-null at this point.
            if (mediaIdString != null)
                MediaIds = MediaComConverters.StringToArrayUInt32(mediaIdString);
        }

        public override void GetAlbumMetaInformation()
        {
            try
            {
                string outAlbum;
                string outArtist;
                string outPublishDate;

                MediaComBridge.mediaShareInterface.GetZMusicAlbums(mediaIdString, MediaIds.Length, out outAlbum, out outArtist, out outPublishDate);
                artist = MediaComConverters.CleanNames(outArtist);
                album = MediaComConverters.CleanNames(outAlbum);
                publishdate = MediaComConverters.StringToArrayLong(outPublishDate);

                // Builds one key per id, taken from the album name at the same index. If album has
                // fewer entries than MediaIds, the IndexOutOfRangeException caught below ends the
                // loop and the later keys stay null.
                key = new string[MediaIds.Length];
                for (int i = 0; i < MediaIds.Length; i++)
                {
                    key[i] = MediaComConverters.GetStringKey(album[i]);
                }
            }
            catch (COMException)
            { }
            catch (IndexOutOfRangeException)
            { }
        }
    }
}
