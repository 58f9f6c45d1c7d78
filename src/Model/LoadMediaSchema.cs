using System.Linq;

namespace DlnaApplication.Model
{
    /// <summary>
    /// The base defaults are synchronous loading, zero latencies and item limits, and garbage
    /// collection forced.
    /// </summary>
    public abstract class LoadMediaSchema
    {
        public bool asynchronousLoading;
        public MetaDataLoading metaDataLoading;
        public uint timeToWaitForStop = 500;

        public bool useFullSizeThumbnails;
        public uint metaDataItemLoadLatency;
        public uint thumbnailLoadLatency;
        public uint thumbnailScrollingLoadLatency;
        public uint maxItemsToLoad;
        public bool createThumbnailsInSeparateThread;
        public uint mediaItemCreationPollingInterval = 100;  // default is to poll for self's creation every 1/10 second
        public bool getMediaIdsFromSubalbumsRecursively;
        public uint itemBackloadOffset;
        public uint itemReloadOffset;
        public uint unloadQueueSize;
        public bool forceGarbageCollect = true;

        protected LoadMediaSchema() { }
    }

    public class SynchronousLoadMediaSchema : LoadMediaSchema
    {
        /// <summary>
        /// Keeps every base default: GenerateMediaItems adds items inline with no sleeps.
        /// </summary>
        public SynchronousLoadMediaSchema() : base() { }
    }

    public class AsynchronousLoadMediaSchema : LoadMediaSchema
    {
        /// <summary>
        /// Defaults to inBackground, so items are posted to the dispatcher 20 ms apart.
        /// </summary>
        public AsynchronousLoadMediaSchema(MetaDataLoading metaDataLoading = MetaDataLoading.inBackground)
            : base()
        {
            asynchronousLoading = true;
            this.metaDataLoading = metaDataLoading;
            // Used as the Thread.Sleep time in milliseconds between item creations.
            metaDataItemLoadLatency = 20;
            thumbnailLoadLatency = 20;
            maxItemsToLoad = 1000; // Max number of items to load at one time will be 1000
        }
    }

    public class VirtualLoadMediaSchema : LoadMediaSchema
    {
        public VirtualLoadMediaSchema() : base()
        {
            asynchronousLoading = true;
            // Makes LoadMediaMetaInformation run GenerateMediaItems on a new thread, so it returns
            // before the items exist.
            createThumbnailsInSeparateThread = true;
            metaDataLoading = MetaDataLoading.inBackground;
            metaDataItemLoadLatency = 20;
            thumbnailLoadLatency = 30;
            thumbnailScrollingLoadLatency = 10;
            maxItemsToLoad = 100;  // Max number of items to load at one time will be 100
            unloadQueueSize = 200; // if you are loading 100 at a time you will need to 
            // double this number as it will take 100/X iterations for the load of new items 
            // to complete and then 100/Y iterations for the unload of old items to complete
            // where X is the number of threads that are allowed to load at one time and Y 
            // is the number of threads that are allow to unload a time.
            itemBackloadOffset = 0; // index to load backwards from when scrolling
            itemReloadOffset = 50; // index l;ocation to load behind
        }
    }
}
