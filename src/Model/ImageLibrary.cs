/*
 * Picture library built on MediaShareMediaLibrary that fetches photo ids, titles and publish dates
 * from the media-sharing COM bridge and turns each id into an ImageItem. LoadMediaIds fills
 * MediaIds, GetAlbumMetaInformation fetches titles and dates for those ids, and GenerateMediaItems
 * then adds one item per id, either directly or through the UI dispatcher, depending on the
 * schema. LoadAlbumSlideShow runs the whole sequence synchronously for one album.
 * HasExternalImages and FindIndex look at items of type ExternalImage.
 */
using System;
using System.Threading;
using System.Windows;
using System.Runtime.InteropServices;
using DlnaApplication.Utils;

namespace DlnaApplication.Model
{
    public class ImageLibrary : MediaShareMediaLibrary
    {
        string[] titleList;
        long[] publishDates;
        bool slideshow;

        public ImageLibrary() : base(LibType.Pictures)
        {
        }

        public ImageLibrary Media
        {
            get { return (this); }
        }

        public bool SlideShow
        {
            get { return slideshow; }
            set { slideshow = value; }
        }

        public ImageLibrary(uint albumMediaId, LoadMediaSchema schema = null) :
            base(albumMediaId, LibType.Pictures, schema)
        {
        }

        override public void LoadMediaIds()
        {
            try
            {
                // With the recursive flag, ids come from the album and all its subalbums, and
                // mediaIdString is not refreshed here. Otherwise the bridge returns the album's
                // ids as a string, which is also kept for GetZPhotos.
                if (Schema.getMediaIdsFromSubalbumsRecursively)
                {
                    this.MediaIds = AlbumImageLibrary.GetAllMediaIdsFromAlbum(this.albumMediaId);
                }
                else
                {
                    MediaSharing.MediaComBridge.mediaShareInterface.GetZPhotoIds(this.albumMediaId, out this.mediaIdString);
                    this.MediaIds = Utils.MediaComConverters.StringToArrayUInt32(this.mediaIdString);
                }
            }
            catch (COMException e)
            {
                DebugUtils.printExceptionToTrace("Unable to call GetZPhotoIds to get image media ids", e);
            }
        }

        override protected void GenerateMediaItems()
        {
            // The asMediaLoads mode does not build items through this bulk path, so it is refused.
            if (Schema.metaDataLoading == MetaDataLoading.asMediaLoads)
            {
                throw new InvalidOperationException("CreateAllThumbnails not valid for this schema");
            }

            if (MediaIds != null)
            {
                for (int i = 0; i < MediaIds.Length; i++)
                {
                    if (Schema.metaDataLoading == MetaDataLoading.inBackground)
                    {
                        // A stopped loader ends the loop unless its StopCreateThumbails flag is
                        // set.
                        if (virtualMediaLoader.Stopped && !virtualMediaLoader.StopCreateThumbails)
                        {
                            return;
                        }
                        // Each add is queued on the UI dispatcher with loadThumbnail false, and
                        // the loop sleeps metaDataItemLoadLatency ms between queues; with a
                        // latency of 50 and 20 ids, queuing takes about one second.
                        Deployment.Current.Dispatcher.BeginInvoke(new AddItemFromMediaIdCallback(this.AddItemWithThumbnailFromMediaId), i, false);

                        Thread.Sleep((int)Schema.metaDataItemLoadLatency);
                    }
                    else
                    {
                        this.AddItemWithThumbnailFromMediaId(i, false);
                    }
                }
            }
        }

        override public void GetAlbumMetaInformation()
        {
            string titleString = null;
            string dateString = null;
            try
            {
                // Titles and dates come back as strings covering the whole id string; on
                // COMException both stay null before conversion.
                MediaSharing.MediaComBridge.mediaShareInterface.GetZPhotos(mediaIdString, MediaIds.Length, out titleString, out dateString);
            }
            catch (COMException e)
            {
                DebugUtils.printExceptionToTrace("Unable to call GetZPhotos to get image meta data", e);
            }

            this.titleList = Utils.MediaComConverters.CleanNames(titleString);
            this.publishDates = Utils.MediaComConverters.StringToArrayLong(dateString);
        }

        /// <summary>
        /// Runs under the loader's synchronization object. titleList and publishDates are read at
        /// the same position as MediaIds, so index 3 takes the fourth id, title and date. The item
        /// gets an empty image and is added before any thumbnail load is requested.
        /// </summary>
        override public MediaShareMediaItem AddItemWithThumbnailFromMediaId(int index, bool loadThumbnail = false)
        {
            ImageItem item = null;
            MediaSharing.ArtSize size;
            lock (virtualMediaLoader.SynchronizationObject)
            {
                size = MediaSharing.ArtSize.Thumbnail;
                if (Schema.useFullSizeThumbnails)
                {
                    size = MediaSharing.ArtSize.Normal;
                }
                item = new ImageItem(MediaIds[index], size, Schema.asynchronousLoading);
                if (titleList != null)
                {
                    item.Name = titleList[index];
                }

                if (publishDates != null)
                {
                    item.PublishDate = publishDates[index];
                }

                item.CreateEmptyImage();
                base.Add(item);

                if (loadThumbnail)
                {
                    item.LoadThumbnail();
                }
            }
            return item;
        }

        /// <summary>
        /// Replaces the schema and loader with a synchronous schema, gathers ids from the album and
        /// its subalbums, rebuilds mediaIdString from them and fetches the metadata; a COMException
        /// from GetZPhotos is not caught here. CurrentMedia becomes the first id, or InvalidIndex
        /// for an empty album.
        /// </summary>
        public void LoadAlbumSlideShow(uint albumId)
        {
            this.albumMediaId = albumId;
            this.schema = new SynchronousLoadMediaSchema();
            this.virtualMediaLoader = new VirtualMediaLoader(this, this.schema);
            this.MediaIds = AlbumImageLibrary.GetAllMediaIdsFromAlbum(albumMediaId);
            this.mediaIdString = Utils.MediaComConverters.UInt32ArrayToString(this.MediaIds);

            string titleString = null;
            string dateString = null;
            MediaSharing.MediaComBridge.mediaShareInterface.GetZPhotos(mediaIdString, MediaIds.Length, out titleString, out dateString);

            titleList = Utils.MediaComConverters.CleanNames(titleString);
            publishDates = Utils.MediaComConverters.StringToArrayLong(dateString);

            GenerateMediaItems();
            CurrentMedia = (MediaIds.Length > 0) ? MediaIds[0] : InvalidIndex;

            SlideShow = true;
        }

        public bool HasExternalImages()
        {
            bool bHasExternalImages = false;
            if (this.Count > 0)
            {
                // Only the first item's exact type is checked, so subclasses of ExternalImage do
                // not count.
                bHasExternalImages = (this[0].GetType() == typeof(ExternalImage));
            }
            return bHasExternalImages;
        }

        public string CurrentExternalId { get; set; }

        /// <summary>
        /// Returns the position of the first ExternalImage with that id; when none matches, -1 cast
        /// to uint gives 4294967295.
        /// </summary>
        public uint FindIndex(string externalId)
        {
            int thisIndex = -1;
            for(int i=0; i<Count; i++)
            {
                if((this[i].GetType() == typeof(ExternalImage)) &&
                   ((ExternalImage)this[i]).ExternalId == externalId ) 
                {
                    thisIndex = i;
                    break;
                }
            }

            return (uint) thisIndex;
        }
    }
}
