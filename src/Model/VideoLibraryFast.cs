using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DlnaApplication.Utils;
using MediaSharing;
using DlnaApplication.Model;
using System.Windows;


namespace DlnaApplication.Model
{
    /// <summary>
    /// Video library that fetches only the id list up front and loads each video's metadata on
    /// first index access. The metadata is cached in parallel arrays that share their slots with
    /// mediaIds.
    /// </summary>
    public class VideoLibraryFast : MediaShareMediaLibrary, IList, IEnumerable
    {
        // Media library contains videos of specific video type
        private VideoType    videoType;

        // Cached video attributes
        private short[]      videoTypes = null;
        /// <summary>
        /// Every cache array has the same length as mediaIds. A null entry in names marks a slot
        /// whose metadata has not been fetched yet.
        /// </summary>
        private string[]     names = null;
        private Int64[]      publishDates = null;
        private UInt32[]     lengths = null;
        private string[]     artists = null;
        private string[]     series = null;
        private UInt32[]     mediaIds = null;
        bool reload = false;

        protected static VideoLibraryFast allVideos;
        protected static VideoLibraryFast personalVideos;


        // Count initial value indicates that count must be calculated
        private int count = -1;

        // This constructor is here for completeness but is not used.
        public VideoLibraryFast() : base(LibType.Videos)
        {
        }


        /// <summary>
        /// Provide a single instance of the Video Library for the given video type (All or Personal videos).
        /// </summary>
        public static VideoLibraryFast GetInstance(VideoType type)
        {
            // One shared instance per video type, created on first request. Any type other than
            // Personal or All gives null.
            if (type == VideoType.Personal)
            {
                if (personalVideos == null)
                    personalVideos = new VideoLibraryFast(type);
                return personalVideos;

            }
            else if (type == VideoType.All)
            {
                if (allVideos == null)
                    allVideos = new VideoLibraryFast(type);
                return allVideos;
            }

            return null;
        }

        public VideoLibraryFast(VideoType videoType, bool reload = false)  : base(LibType.Videos) 
        {
            this.videoType = videoType;

        }

        public VideoLibraryFast(VideoType videoType, UInt32 MediaId)
            : base(LibType.Videos)
        {
            this.videoType = videoType;
        }
  

        // Property Count to plug in to MediaLibrary indexer interface
        public int Count
        {
            get
            {
                // A count of -1 means not computed yet. The count is also recomputed on every read
                // while reload is true.
                if (count == -1 || reload == true)
                {
                    try
                    {
                        int start = Environment.TickCount;
                        // With force false the server is queried only while mediaIds is still
                        // null, so later reads reuse the cached ids.
                        LoadMediaIds(false);
                        if (mediaIds == null)
                        {
                            count = 0;
                        }
                        else
                        {
                            count = mediaIds.Length;
                        }
                    }
                    catch (COMException e)
                    {
                        DebugUtils.printExceptionToTrace("Unable to load videos", e);
                    }
                }
                return count;
            }
        }

        // Property mediaIds is exposed to allow other collections to be located from photo media ids
        public UInt32[] MediaIds
        {
            get
            {
                return mediaIds;
            }
        }

        // Lazy loading indexer. Bases the return on the ID structures held collaboratively with mediacom server
        public object this[int index]
        {
            get
            {

                // An index past the end gives null instead of throwing. mediaIds must already be
                // loaded, for example by reading Count first.
                if (index >= mediaIds.Length)
                {
                    return (null);
                }

                // Note videos are stored in array in reverse order to that expected, so use relative index to access array for other data and 
                // use mediaids entry directly since actual media id is required
                UInt32 mediaId, relativeIndex;
      
                    // Ids are held in reverse of display order, so the caller's index is mirrored.
                    // With 5 ids, index 0 reads slot 4 and index 4 reads slot 0.
                    relativeIndex = (UInt32) (mediaIds.Length - 1 - index);
                    mediaId = mediaIds[relativeIndex];
                

                VideoItem video = new VideoItem(mediaId);
                // The cache arrays line up with mediaIds, so the mirrored slot is passed here, not
                // the caller's index.
                AddVideoMetaData(video, (int)relativeIndex);

              
                    ImageItem thumb = new ImageItem(mediaId, MediaSharing.ArtSize.Thumbnail, false);

                    // Don't load the thumbnail yet since lazy loading - do this in a separate thread for UI flow
                    video.Thumbnail = thumb;
               
                return (video);
            }

            set
            {
                // No action here
            }
        }

        //  CheckMediaAdded - Media Library calls this function to check for added videos when an item not present is demand
        static public bool CheckMediaAdded()
        {
            bool updated = false;
            string mediaIdString = "";

            // The comparison needs both libraries loaded. Until then, no change is reported.
            if (personalVideos == null || personalVideos.mediaIds == null || allVideos == null || allVideos.mediaIds == null)
            {
                return updated;
            }

            try
            {
                // The unfiltered All list still includes personal videos, so it is compared
                // against both cached lists together.
                MediaComBridge.mediaShareInterface.GetZVideoIds(MediaSharing.VideoType.All, 0, out mediaIdString);

            }
            catch (COMException)
            {
                return false;
            }

            UInt32[] mediaIds = MediaComConverters.StringToArrayUInt32(mediaIdString);

            if (mediaIds == null)
            {
                return false;
            }

            // A different total counts as a change without looking at individual ids.
            if (mediaIds.Length != allVideos.mediaIds.Length + personalVideos.mediaIds.Length)
            {
                updated = true;
            }
            else
            {
                // With equal totals, every server id must appear in one of the cached lists. The
                // first missing id ends the scan, so an id swapped for a new one is also reported.
                for (int index = mediaIds.Length - 1; index >= 0; index--)
                {
                    bool found = false;

                    for (int index1 = allVideos.mediaIds.Length - 1; index1 >= 0; index1--)
                    {
                        if (mediaIds[index] == allVideos.mediaIds[index1])
                        {
                            found = true;
                            break;
                        }
                    }

                    for (int index1 = personalVideos.mediaIds.Length - 1; index1 >= 0; index1--)
                    {
                        if (mediaIds[index] == personalVideos.mediaIds[index1])
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        updated = true;
                        break;
                    }
                }
            }
            return updated;
        }
        
        // MediaClass - Media items loaded from this library have a type of Video
        public override MediaItemBase.ClassType MediaClass
        {
            get { return MediaItemBase.ClassType.Video; }
        }

        // LoadMediaIds - Store a structure for each muIn the media library but don't load information on 
        // each one at this stage. (programs using the library can interrogate entries individually)
        public override void LoadMediaIds()
        {
            LoadMediaIds(false);
        }

        public void LoadMediaIds(bool force)
        {
            if (mediaIds == null || force == true)
            {
                try
                {
                    // On a COMException the library becomes empty (count 0, no ids) and loses any
                    // ids it had before.
                    MediaComBridge.mediaShareInterface.GetZVideoIds(videoType, albumMediaId, out mediaIdString);
                }
                catch (COMException)
                {
                    count = 0;
                    mediaIds = null;
                    return;
                }

                mediaIds = MediaComConverters.StringToArrayUInt32(mediaIdString);

                if (mediaIds != null)
                {

                    //work around bug on server. 
                    if (videoType == MediaSharing.VideoType.All)
                    {
                        // The All list from the server also contains personal videos, which are
                        // trimmed here. This has to happen before the cache arrays are sized,
                        // because they take the filtered length.
                        FilterIDs();
                    }
                    

                    // Fresh arrays drop all cached metadata, so after a forced reload every entry
                    // is fetched again on its first access.
                    videoTypes = new short[mediaIds.Length];
                    names = new string[mediaIds.Length];
                    publishDates = new Int64[mediaIds.Length];
                    lengths = new UInt32[mediaIds.Length];
                    artists = new string[mediaIds.Length];
                    series = new string[mediaIds.Length];
                    count = mediaIds.Length;
                }
            }
        }


        /// <summary>
        /// All shares gets all videos including persornal, but this is not the behaviour we require for the all video list.
        /// This fucntion trims personal vidos from the id list.
        /// </summary>
        private void FilterIDs()
        {
            bool found = false;
            List<uint> tempList = new List<uint>();

            // LoadMediaIds on the Personal instance never filters, because its type is not All, so
            // this call cannot come back here.
            GetInstance(VideoType.Personal).LoadMediaIds(false); // the personal ids to trim, if not loaded yet

            if ((personalVideos == null) || (personalVideos.mediaIds == null))
                return;

            // Equal lengths are taken to mean that every id is personal. The list is then emptied
            // without comparing individual ids.
            if (personalVideos.mediaIds.Length == mediaIds.Length)
            {
                // An empty array rather than null, so the library reports zero videos instead of
                // an unloaded state.
                mediaIds = new uint[0];
                return;//contains only personal videos
            }
            
            foreach (uint allVideoId in mediaIds)
            {
                found = false;

                // Each id is compared against the whole personal list, so the cost grows with the
                // product of the two list lengths.
                for (int index = 0; index < personalVideos.mediaIds.Length; index++)
                {
                    if (allVideoId == personalVideos.mediaIds[index])
                    {
                        found = true;
                    }
                }

                if (found == false)
                {
                    tempList.Add(allVideoId);
                }
            }

            mediaIds = tempList.ToArray();
        }


        // Add meta data (such as artist and album) if it has not already been loaded. 
        private void AddVideoMetaData(VideoItem video, int index)
        {
            // These locals shadow the cache fields of the same names, so the fields are reached
            // through "this." below.
            string attributes = "";
            string names = "";
            string dates = "";
            string lengths = "";
            string artists = "";
            string series = "";

            // Load from cached local structure if it exists, otherwise load from the media server
            if (this.names[index] == null)
            {
                try
                {
                    MediaComBridge.mediaShareInterface.GetZVideos(MediaComConverters.UInt32ArrayToString(new UInt32[] { video.MediaId }), 1, out attributes, out names, out dates, out lengths, out artists, out series);
                }
                catch (COMException)
                {
                    // On failure the video keeps its defaults and the slot stays unfilled, so the
                    // next access for this index tries the server again.
                    return;
                }
                // Only one id was requested, so element 0 of each converted array is the value for
                // that video.
                videoTypes[index] = MediaComConverters.StringToArrayShort(attributes)[0];
                video.VideoType = (MediaSharing.VideoType)MediaComConverters.StringToArrayShort(attributes)[0];

                // Each chained assignment fills both the returned item and the cache slot in one
                // step.
                video.Title = this.names[index] = MediaComConverters.CleanNames(names)[0];
                video.PublishDate = publishDates[index] = MediaComConverters.StringToArrayLong(dates)[0];
                video.Length = this.lengths[index] = MediaComConverters.StringToArrayUInt32(lengths)[0];
                video.Artist = this.artists[index] = MediaComConverters.CleanNames(artists)[0];
                video.Series = this.series[index] = MediaComConverters.CleanNames(series)[0];
            }
            else
            {
                video.Title = this.names[index];
                video.VideoType = (MediaSharing.VideoType)videoTypes[index];
                video.PublishDate = publishDates[index];
                video.Length = this.lengths[index];
                video.Artist = this.artists[index];
                video.Series = this.series[index];
            }
      
        }


        ////////////////////////////////////////////////////////////////////////////////////////////////////////
        // Following functions from MediaShareImageLibrary
        // Disabled for this release (11/2010) but kept for future use.
        ////////////////////////////////////////////////////////////////////////////////////////////////////////

        // LoadAllThumbnails - Load all thumbnails on a shared image library
        public override void LoadAllThumbnails()
        {
            // These inherited operations are disabled for this library and always throw.
            throw new NotSupportedException();
        }

        // AddItemWithThumbnailFromMediaId - Add an item with the presnet of a thumbnail. Only the item number (index) is passed
        public override MediaShareMediaItem AddItemWithThumbnailFromMediaId(int index, bool load = false)
        {
            throw new NotSupportedException();
        }

        // GenerateMediaItems - Generate a list identifying the filenames from the share
        // This list is immediately visible in the UI list but has no thumnail
        protected override void GenerateMediaItems()
        {
            throw new NotSupportedException();
        }

        // GetSharedImageLibraryMetaInformation - Get meta information specifc to this media library
        public override void GetAlbumMetaInformation()
        {
           throw new NotSupportedException();
       }
    }
}
