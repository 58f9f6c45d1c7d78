/*
 * Base for the music libraries. LoadMediaIds fills the id string and MediaIds, and
 * GetAlbumMetaInformation fills a set of parallel metadata arrays whose entry i belongs to
 * MediaIds[i]. GenerateMediaItems then turns each id into a MusicItem carrying that entry.
 * Subclasses replace the two loading steps and fill only the arrays they have data for; the rest
 * stay null and are skipped when items are built. The schema decides whether items are added at
 * once or posted one by one to the UI dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using MediaSharing;
using DlnaApplication.Utils;
using System.Threading;
using System.Runtime.InteropServices;

namespace DlnaApplication.Model
{
    public class MusicLibrary : MediaShareMediaLibrary
    {
        /// <summary>
        /// Index i of every array describes MediaIds[i]. A subclass with no data for a field leaves
        /// its array null.
        /// </summary>
        protected string[] title;
        protected string[] artist;
        protected string[] album;
        protected uint[] length;
        protected long[] publishdate;
        protected string[] key;
        protected string[] playlist;
        protected uint[] songcount;

        public MusicLibrary() : base(LibType.Music) {}
        public MusicLibrary(LibType type) : base(type) { }
        public MusicLibrary(uint albumMediaId, LibType type, LoadMediaSchema schema = null)
            : base(albumMediaId, type, schema)
        {
            this.albumMediaId = albumMediaId;
        }
        public override void LoadMediaIds()
        {
            try
            {
                // Fetches the songs under albumMediaId.
                MediaComBridge.mediaShareInterface.GetZMusicSongIds(albumMediaId, out mediaIdString);
            }
            catch (COMException e)
            {
                DebugUtils.printExceptionToTrace("Unable to load music", e);
            }
            if (mediaIdString != null)
                MediaIds = MediaComConverters.StringToArrayUInt32(mediaIdString);
        }
        public override MediaShareMediaItem AddItemWithThumbnailFromMediaId(int index, bool load=false)
        {
            throw new NotImplementedException();
        }
        public override void GetAlbumMetaInformation()
        {
            try
            {
                string outTitle;
                string outAlbum;
                string outArtist;
                string outMusicLength;
                MediaComBridge.mediaShareInterface.GetZMusicSongs(mediaIdString, MediaIds.Length, out outTitle, out outAlbum, out outArtist, out outMusicLength);
                title = MediaComConverters.CleanNames(outTitle);
                artist = MediaComConverters.CleanNames(outArtist);
                album = MediaComConverters.CleanNames(outAlbum);
                length = MediaComConverters.StringToArrayUInt32(outMusicLength);
                key = new string[MediaIds.Length];
                for (int i = 0; i < MediaIds.Length; i++)
                {
                    // Song keys are derived from titles, one per id.
                    key[i] = MediaComConverters.GetStringKey(title[i]);
                }
            }
            catch (COMException)
            {}
        }
        protected override void GenerateMediaItems()
        {
            int index = 0;
            // asMediaLoads is rejected before any item is added.
            if (Schema.metaDataLoading == MetaDataLoading.asMediaLoads)
            {
                throw new InvalidOperationException("CreateAllThumbnails not valid for this schema");
            }

            for (int i = 0; i < MediaIds.Length; i++)
            {
                uint songId = MediaIds[i];
                // music is declared inside the loop, so each queued lambda below adds its own item
                // rather than the last one.
                MusicItem music = new MusicItem(songId);
                AddMetaData(music, index);
                if (Schema.metaDataLoading == MetaDataLoading.upFront)
                {
                    Add(music);
                }
                else
                {
                    // Outside upFront mode, each Add is posted to the UI dispatcher under the
                    // loader's lock. The loop sleeps metaDataItemLoadLatency milliseconds between
                    // items, so the calling thread is held for roughly the item count times the
                    // latency. If this ran on the UI thread, the queued adds would only execute
                    // after the loop ends.
                    System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                            lock (virtualMediaLoader.SynchronizationObject)
                            {
                                Add(music);
                            }
                    });
                    Thread.Sleep((int)Schema.metaDataItemLoadLatency);
                }
                index++;
            }
        }
        /// <summary>
        /// Copies entry index of each non-null array. An array shorter than MediaIds throws at that
        /// index, and the catch ends copying for this item. For example, with only three titles,
        /// item 3 gets no title and none of the fields set after it.
        /// </summary>
        private void AddMetaData(MusicItem music, int index)
        {
            try
            {
                // handle any subset that exists
                if (title != null)
                {
                    music.Title = title[index];
                }
                if (album != null)
                {
                    music.Album = album[index];
                }
                if (artist != null)
                {
                    music.Artist = artist[index];
                }                
                if (length != null)
                {
                    music.Length = length[index];
                }
                if (publishdate != null)
                {
                    music.PublishDate = publishdate[index];
                }
                if (key != null)
                {
                    music.Key = key[index];
                }
                if (playlist != null)
                {
                    music.Playlist = playlist[index];
                }
                if (songcount != null)
                {
                    music.SongCount = songcount[index];
                }
            }
            catch (IndexOutOfRangeException)
            {
            }
        }
        //sort methods belong to the library by now
        public void swap_songs(int i, int j)
        {
            // Swaps both the collection entries and MediaIds so they stay aligned; for example,
            // ids [5, 7, 9] with i=0 and j=2 become [9, 7, 5]. The metadata arrays keep their
            // original order.
            MediaItemBase pi = this[j];
            this[j] = this[i];
            this[i] = pi;
            uint ui = MediaIds[j];
            MediaIds[j] = MediaIds[i];
            MediaIds[i] = ui;
        }
    }
}
