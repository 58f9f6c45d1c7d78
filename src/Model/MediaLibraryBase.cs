/*
 * Observable collections of media items, each with a library type and a current-media index.
 * MediaShareMediaLibrary adds the loading pipeline: LoadMediaMetaInformation has a derived class
 * fill MediaIds, read album data and then generate items, inline or on a new thread, as its
 * LoadMediaSchema says. Thumbnails load either through the VirtualMediaLoader or one by one via
 * ImageItem.StartImageLoader, and StopLoading and Dispose stop that loader. Helpers compare
 * libraries by MediaId and find item positions, returning InvalidIndex when nothing matches.
 */
using DlnaApplication.Utils;
using System.Threading;
using System.Windows;
using System;
using Microsoft.Phone.Controls;
using System.Collections.ObjectModel;

namespace DlnaApplication.Model
{   
    public abstract class MediaLibraryBase : ObservableCollection<MediaItemBase>
    {   
        public enum LibType { AllPictures, FavoritePictures, History, AlbumPictures, AlbumMusic,ArtistAlbumMusic, ArtistMusic,
            GenreMusic, Music, AllVideos, PersonalVideos, MovieVideos, TvVideos, MusicVideos, Pictures, Videos, Mixed,MusicPlaylists, Unknown};

        MediaLibraryBase.LibType libraryType;

        uint currentMedia;
        /// <summary>
        /// Value both FindIndex overloads return on a miss, since casting -1 to uint gives
        /// 0xFFFFFFFF.
        /// </summary>
        public const uint InvalidIndex = 0xFFFFFFFF;
        /// <summary>
        /// The base returns this same instance, so callers share its state unless a derived class
        /// overrides the method.
        /// </summary>
        public virtual MediaLibraryBase Copy()
        {
            return this;
        }

        /// <summary>
        /// Controls whether AlbumLibrary contains pictures or music content
        /// </summary>
        public MediaLibraryBase(LibType type)
        {
            LibraryType = type;
        }
        /// <summary>
        /// Private, so derived classes can only use the constructor that takes a LibType.
        /// </summary>
        private MediaLibraryBase()
        {            
        }

        public MediaLibraryBase.LibType LibraryType { get { return libraryType; } set { libraryType = value; } }
        public uint CurrentMedia { get { return currentMedia; } set { currentMedia = value; } }
    }

    public abstract class MediaShareMediaLibrary : MediaLibraryBase, IDisposable
    {
        /// <summary>
        /// Static and shared by every library instance; ResetTicks and ReportTicks store a tick
        /// count in it.
        /// </summary>
        protected static int totalTicks=0;
        protected LoadMediaSchema schema;
        protected VirtualMediaLoader virtualMediaLoader;

        public LoadMediaSchema Schema
        {
            get { return schema; }
            set { schema = value; }
        }
        public VirtualMediaLoader Loader
        {
            get
            {
                return virtualMediaLoader;
            }
        }

        #region Load Media
        /// <summary>
        /// Gets MediaIds, MediaIds always relates to albums, not for Music management
        /// </summary>
        protected uint albumMediaId;

        public uint AlbumMediaId
        {
            get { return albumMediaId; }
        }

        protected string mediaIdString;
        /// <summary>
        /// This constructor creates no VirtualMediaLoader and runs no loading, so Loader stays
        /// null.
        /// </summary>
        public MediaShareMediaLibrary(LibType type)
            : base(type)
        {
            schema = new SynchronousLoadMediaSchema();

        }


        public uint[] MediaIds
        {
            get { return mediaIdArray; }
            set { mediaIdArray = value; }
        }
        protected uint[] mediaIdArray;

        public uint CurrentAlbum
        {
            get { return currentAlbum; }
            set 
            {
                currentAlbum = value; 
            }
        }
        uint currentAlbum;

        /// <summary>
        /// Without a schema it falls back to SynchronousLoadMediaSchema and creates the loader over
        /// this collection. If the schema asks for upFront metadata, it calls
        /// LoadMediaMetaInformation here, so the derived class's overrides run before that class's
        /// own constructor body.
        /// </summary>
        public MediaShareMediaLibrary(uint albumMediaId, LibType type, LoadMediaSchema loadSchema = null)
            : base(type)
        {
            this.albumMediaId = albumMediaId;            

            if (loadSchema != null)
            {
                schema = loadSchema;
            }
            else
            {
                schema = new SynchronousLoadMediaSchema();
            }

            virtualMediaLoader = new VirtualMediaLoader(this, schema);
            if (schema.metaDataLoading == MetaDataLoading.upFront)
            {
                LoadMediaMetaInformation(albumMediaId);
            }
        }

        /// <summary>
        /// Reports the class of the first item only. An empty library gives NotSpecified, and a
        /// first item that is not a MediaShareMediaItem throws InvalidCastException.
        /// </summary>
        public virtual MediaItemBase.ClassType MediaClass
        {
            get
            {
                if (Count > 0)
                {
                    return ((MediaShareMediaItem)(Items[0])).Class;
                }
                else
                {
                    return DlnaApplication.Model.MediaItemBase.ClassType.NotSpecified;
                }
            }
        }

        #endregion

        #region Handle Items

        /// <summary>
        /// Common delegate for AddItemFromMediaId() methods
        /// </summary>
        /// <param name="index"></param>
        /// <param name="load"></param>
        /// <returns></returns>
        public delegate MediaShareMediaItem AddItemFromMediaIdCallback(int index, bool load = false);

        /// <summary>
        /// This method should add mediaitems from HandleMediaItems()
        /// </summary>
        /// <param name="index">Playlist index of Item</param>
        /// <param name="load">Should the data be loaded in this method</param>
        /// <returns>Created MediaItem</returns>
        public abstract MediaShareMediaItem AddItemWithThumbnailFromMediaId(int index, bool load = false);

        #endregion

        #region Create Mediaitems
        public abstract void LoadMediaIds();
        ~MediaShareMediaLibrary()
        {
            Dispose(false);
        }

        /// <summary>
        /// Order matters: LoadMediaIds must fill mediaIdArray first, and if it stays null nothing
        /// else runs. Otherwise album metadata is read and, unless the schema defers metadata to
        /// asMediaLoads, GenerateMediaItems runs inline or on a new thread. In the threaded case
        /// this method returns before the items exist.
        /// </summary>
        public virtual void LoadMediaMetaInformation(uint albumId)
        {
            ResetTicks();
            albumMediaId = albumId;

            LoadMediaIds();
            if (mediaIdArray != null)
            {
                GetAlbumMetaInformation();                
                if (schema.metaDataLoading != MetaDataLoading.asMediaLoads)
                {
                    if (schema.createThumbnailsInSeparateThread == true)
                    {
                        var thumbnailThread = new System.Threading.Thread(new System.Threading.ThreadStart(GenerateMediaItems))
                        {
                            Name = "CreateThumnnailTHread"
                        };
                        thumbnailThread.Start();
                    }
                    else
                    {
                        GenerateMediaItems();
                    }
                }
            }
            ReportTicks("MediaLibrary::LoadMediaMetaInformation: Finished in");
        }
        public abstract void GetAlbumMetaInformation();
        protected abstract void GenerateMediaItems();

        #endregion



        #region Load Album specific data
        /// <summary>
        /// With asynchronous loading the VirtualMediaLoader does the work. Otherwise each item is
        /// visited: an ImageItem loads itself, and any other item gets a new ImageItem of Normal or
        /// Thumbnail size, per the schema, as its Thumbnail. ImageItems are kept out of that
        /// assignment because their Thumbnail setter throws.
        /// </summary>
        public virtual void LoadAllThumbnails()
        {
            if(schema.asynchronousLoading)
            {
                virtualMediaLoader.Start();
            }
            else
            {
                foreach (var item in this)
                {
                    // Every item must be a MediaShareMediaItem, or this cast throws
                    // InvalidCastException.
                    MediaShareMediaItem m = (MediaShareMediaItem)item;
                    ImageItem imageItem = null;
                    if ((m.GetType() == typeof(ImageItem)) || (m.GetType().IsSubclassOf(typeof(ImageItem))))
                    {
                        imageItem = (ImageItem)m;
                    }
                    else
                    {
                        if (schema.useFullSizeThumbnails == true)
                        {
                            imageItem = new ImageItem(m.MediaId, MediaSharing.ArtSize.Normal);
                        }
                        else
                        {
                            imageItem = new ImageItem(m.MediaId, MediaSharing.ArtSize.Thumbnail);
                        }
                        m.Thumbnail = imageItem;
                    }
                        
                    // StartImageLoader throws NotSupportedException for an ImageItem built with
                    // asynchronous loading.
                    imageItem.StartImageLoader();
                }
            }
        }

        /// <summary>
        /// Acts only when the schema uses asynchronous loading, which is the case where the loader
        /// does the work.
        /// </summary>
        public void StopLoading()
        {
            if (schema.asynchronousLoading)
            {                
                Loader.Stop(true);
            }
        }        
        #endregion        

        #region Comparments

        /// <summary>
        /// Matches by MediaId rather than by reference, so a different object with the same id
        /// counts as contained; it is a linear scan.
        /// </summary>
        public bool ContainsMediaItem(MediaShareMediaItem containsItem)
        {
            foreach (MediaShareMediaItem mediaItem in this)
            {
                if (containsItem.MediaId == mediaItem.MediaId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks membership by MediaId, ignoring order and duplicates; an empty containsLibrary
        /// gives true. Each lookup rescans this library, so the cost grows with the product of both
        /// counts.
        /// </summary>
        public bool ContainsAll(MediaShareMediaLibrary containsLibrary)
        {
            foreach (MediaShareMediaItem mediaItem in containsLibrary)
            {
                if (ContainsMediaItem(mediaItem) == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Together with the count check, this is true only when both libraries have the same count
        /// and the same MediaId at every position. Example: this = [5, 7] and other = [5, 7] gives
        /// true, while other = [5] fails at i = 1. Two empty libraries give true.
        /// </summary>
        public bool ContainsAllInOrder(MediaShareMediaLibrary containsLibrary)
        {
            if (containsLibrary.Count > this.Count)
            {
                return false;
            }
            for (int i = 0; i < this.Count; i++)
            {
                if (i >= containsLibrary.Count || containsLibrary[i].MediaId != this[i].MediaId)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region performance

        /// <summary>
        /// Both timing helpers just store the current Environment.TickCount in the shared
        /// totalTicks.
        /// </summary>
        protected static void ResetTicks()
        {
            totalTicks = Environment.TickCount;
        }

        protected static void ReportTicks(string info)
        {
            totalTicks = Environment.TickCount;
        }
        #endregion

        #region Find methods
        /// <summary>
        /// IndexOf gives -1 for a missing item, which the cast turns into InvalidIndex.
        /// </summary>
        public uint FindIndex(MediaShareMediaItem item)
        {
            return (uint)IndexOf(item);            
        }
        /// <summary>
        /// Returns the first position whose MediaId matches; a miss leaves counter at -1, which the
        /// cast makes 0xFFFFFFFF (InvalidIndex).
        /// </summary>
        public uint FindIndex(uint mediaId)
        {
            int counter = -1;
            for (int i = 0; i < Count; i++)
            {
                if (this[i].MediaId == mediaId)
                {
                    counter = i;
                    break;
                }
            }
            return (uint)counter;
        }
        #endregion

        /// <summary>
        /// The loader is stopped on both paths but disposed only when called from Dispose(); from
        /// the finalizer it is only stopped. Items are cleared either way.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(virtualMediaLoader != null)
            {
                virtualMediaLoader.Stop(true);
                if (disposing)
                {
                    virtualMediaLoader.Dispose();
                }
            }            
            this.ClearItems();
        }
        public void Dispose()
        {            
            // Suppressing finalization keeps the finalizer from repeating this cleanup.
            Dispose(true);
            GC.SuppressFinalize(this);            
        }

    }

    public abstract class AlbumLibrary : MediaShareMediaLibrary
    {
        public AlbumLibrary(LibType type) : base(type) { }
        public AlbumLibrary(uint albumMediaId, LibType type, LoadMediaSchema loadSchema = null) :
            base(albumMediaId, type, loadSchema)
        { }

        /// <summary>
        /// The item count as a uint.
        /// </summary>
        public uint Libraries { get { return (uint)Count; } }
    }

}
