/*
 * Lists all music artists through the COM bridge. LoadMediaIds fetches every artist id and ignores
 * the albumMediaId given to the constructor. GetAlbumMetaInformation then fetches the artist names
 * for that id list and derives one sort key per name. The names land in the inherited artist
 * array, so the base class copies them into each item's Artist and Key.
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
    public class MusicArtistsLibrary : MusicLibrary
    {
        public MusicArtistsLibrary(uint albumMediaId, LoadMediaSchema schema = null)
            : base(albumMediaId, LibType.ArtistMusic, schema)
        {
        }

        public override void LoadMediaIds()
        {
            try
            {
                MediaComBridge.mediaShareInterface.GetZMusicArtistIds(out mediaIdString);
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
                string outArtist;

                MediaComBridge.mediaShareInterface.GetZMusicArtists(mediaIdString, MediaIds.Length, out outArtist);
                artist = MediaComConverters.CleanNames(outArtist);
                // Keys follow the artist names index by index. A shorter name list stops at the
                // caught IndexOutOfRangeException, and the remaining keys stay null.
                key = new string[MediaIds.Length];
                for (int i = 0; i < MediaIds.Length; i++)
                {
                    key[i] = MediaComConverters.GetStringKey(artist[i]);
                }
            }
            catch (COMException)
            { }
            catch (IndexOutOfRangeException)
            { }
        }
    }
}
