using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Threading;
using MediaSharing;
using DlnaApplication.Utils;

namespace DlnaApplication.Model
{
    /// <summary>
    /// This is the class which extends AlbumLibrary class to represent an album of images.
    /// </summary>
    public class AlbumImageLibrary : AlbumLibrary
    {
        /// <summary>
        /// Parallel to mediaIdArray by index. It can be null or shorter than mediaIdArray, and then
        /// the missing names are passed as null.
        /// </summary>
        private String[] albumNames;

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public AlbumImageLibrary()
            : base(LibType.AlbumPictures)
        {
        }

        /// <summary>
        /// This constructor calls and builds a collection of AlbumImageItems to represent the album.
        /// </summary>
        /// <param name="albumMediaId">The media id of the album</param>
        public AlbumImageLibrary(uint albumMediaId, LoadMediaSchema loadSchema = null)
            : base(albumMediaId, LibType.AlbumPictures, loadSchema)
        {
        }

        /// <summary>
        /// This method loads all the media ids from a image album
        /// </summary>
        public override void LoadMediaIds()
        {
                // When a COMException occurs, the exception is only traced and mediaIdArray and
                // mediaIdString keep their previous values.
                try
                {
                    MediaComBridge.mediaShareInterface.GetZPhotoAlbumIds(albumMediaId, out mediaIdString);
                    mediaIdArray = MediaComConverters.StringToArrayUInt32(mediaIdString);
                }
                catch (COMException comEx)
                {
                    Utils.DebugUtils.printExceptionToTrace("Unable to load media ids: ", comEx);
                }
        }

        /// <summary>
        /// This method loads the all of the album information.
        /// </summary>
        public override void GetAlbumMetaInformation()
        {
            string albumNamesString = null;
            try {
                // Must run after LoadMediaIds has set mediaIdString. A null string throws here,
                // outside the COMException handler.
                MediaComBridge.mediaShareInterface.GetZPhotoAlbums(mediaIdString, mediaIdString.Length, out albumNamesString);
                albumNames = MediaComConverters.CleanNames(albumNamesString, false);
            } catch (COMException comEx) {
                DebugUtils.printExceptionToTrace("Unable to load image album names: ", comEx);
            }
        }

        /// <summary>
        /// This method generates all of the media player items.
        /// Can only be used with the aggregate schema.
        /// </summary>
        protected override void GenerateMediaItems()
        {
            // load schema is invalid
            if (Schema.metaDataLoading == MetaDataLoading.asMediaLoads)
            {
                throw new InvalidOperationException("CreateAllThumbnails not valid for this schema");
            }
                
            // A separate counter is kept because foreach provides no index to match against
            // albumNames.
            int cntr = 0;

            foreach (uint mid in mediaIdArray) {
                if (Schema.metaDataLoading == MetaDataLoading.inBackground)
                {
                    // asynchronous meta data loading
                    String name = null;
                    if (albumNames != null && cntr < albumNames.Length) {
                        name = albumNames[cntr];
                    }
                    AlbumImageItem albumImageItem = new AlbumImageItem(mid, name, true);
                    // The item is built on this thread. Creating its image and adding it happen on
                    // the UI thread under the loader lock, so they cannot interleave with
                    // AddItemWithThumbnailFromMediaId.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        lock (virtualMediaLoader.SynchronizationObject)
                        {
                            albumImageItem.CreateEmptyImage();
                            Add(albumImageItem);
                        }
                    });
                    // allow asynchronous threads to "catch up"
                    Thread.Sleep((int)Schema.metaDataItemLoadLatency);
                    cntr++;
                } else {
                    Add(new AlbumImageItem(mid, (albumNames != null && cntr < albumNames.Length) ? albumNames[cntr] : null, false));
                    cntr++;
                }
            }
        }

        /// <summary>
        /// This method adds the album image item of the given index, as GenerateMediaItems() does.
        /// </summary>
        /// <param name="index">Index of the album in the media ids</param>
        /// <param name="load">Should the thumbnail be loaded in this method</param>
        /// <returns>Created AlbumImageItem</returns>
        public override MediaShareMediaItem AddItemWithThumbnailFromMediaId(int index, bool load = false)
        {
            // index must be inside mediaIdArray. When load is true, the lock is also held while
            // the thumbnail loads.
            AlbumImageItem albumImageItem = null;
            lock (virtualMediaLoader.SynchronizationObject)
            {
                String name = null;
                if (albumNames != null && index < albumNames.Length) {
                    name = albumNames[index];
                }
                albumImageItem = new AlbumImageItem(mediaIdArray[index], name, Schema.asynchronousLoading);
                albumImageItem.CreateEmptyImage();
                Add(albumImageItem);

                if (load)
                {
                    albumImageItem.LoadThumbnail();
                }
            }
            return albumImageItem;
        }

        /// <summary>
        /// For a given album, traverse all embedded subalbums and return an array containing all images
        /// embedded in all subalbums
        /// </summary>
        /// <param name="albumID">album Id to start the search</param>
        /// <returns>Array of media ids</returns>
        public static UInt32[] GetAllMediaIdsFromAlbum(UInt32 albumID)
        {
            UInt32[] mediaIds = new UInt32[0];
            mediaIds = GetMediafromAlbum(albumID, mediaIds);
            return mediaIds;
        }

        private static UInt32[] GetMediafromAlbum(UInt32 albumID, UInt32[] current)
        {
            //first find the subalbums
            string results;
            MediaSharing.MediaComBridge.mediaShareInterface.GetZPhotoAlbumIds(albumID, out results);
            if (results != null)
            {
                UInt32[] newAlbumIDs = MediaComConverters.StringToArrayUInt32(results);
                foreach (UInt32 newAlbum in newAlbumIDs)
                {
                    current = GetMediafromAlbum(newAlbum, current);
                }
            }

            // now find the media in this album
            MediaSharing.MediaComBridge.mediaShareInterface.GetZPhotoIds(albumID, out results);
            if (results != null)
            {
                UInt32[] newMediaIDs = MediaComConverters.StringToArrayUInt32(results);
                UInt32 arrayLength = (uint)current.Length;
                // Appends to the end of the array: 3 existing ids plus 2 new ones resize it to 5,
                // and the copy starts at index 3.
                Array.Resize<uint>(ref current, (int)(arrayLength + newMediaIDs.Length));
                Array.Copy(newMediaIDs, 0, current, (int)arrayLength, newMediaIDs.Length);
            }
            return current;
        }
    }
}
