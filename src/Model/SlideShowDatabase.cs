/*
 * Keeps user slide shows in a LINQ to SQL database in isolated storage, as SlideShows rows for
 * each show and SlideShowItems rows that link a show id to a media id, a media class and a
 * zero-based SortOrder position. SlideShowDatabase creates the database file on first
 * construction. Its methods add, list, reorder and delete shows and items, each saving its changes
 * with SubmitChanges. GetMixedMediaLibraryForSlideShow checks the stored ids against the media
 * server's current id lists, drops entries that are no longer present and renumbers the rest.
 * PreviouslyPlayingItem is a separate data contract for a single last-played item; it is
 * serialized rather than held in a table.
 */
using System.Runtime.Serialization;
using MediaSharing;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO.IsolatedStorage;
using DlnaApplication.Utils;
using System.Data.Common;


namespace DlnaApplication.Model
{
    // PreviouslyPlayingItem is used to store the last video played
    // we do not need to store this information in the database
    // because it will only be one item long
    [DataContract]
    public class PreviouslyPlayingItem
    {
        /// <summary>
        /// Backing fields for MediaId and Type; they are serialized through the DataMember
        /// properties, not directly.
        /// </summary>
        protected uint mediaid;
        protected MediaType mediatype;

        [DataMember]
        public uint MediaId
        {
            get
            {
                return mediaid;
            }

            set
            {
                mediaid = value;
            }
        }

        [DataMember]
        public MediaType Type
        {
            get
            {
                return mediatype;
            }

            set
            {
                mediatype = value;
            }
        }

        [DataMember]
        public uint Length
        {
            get;
            set;
        }

        [DataMember]
        public string Artist
        {
            get;
            set;
        }

        [DataMember]
        public string Title
        {
            get;
            set;
        }

        [DataMember]
        public string Album
        {
            get;
            set;
        }
    }



    [Table]
    public class SlideShows
    {
        /// <summary>
        /// Identity column filled in by the database on insert. AutoSync.OnInsert copies the
        /// generated value back into the object during SubmitChanges, so CreateSlideShow returns a
        /// show whose id is already set.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
        public uint SlideShowId
        {
            get
            {
                return slideShowId;
            }
            set
            {
                slideShowId = value;
            }
        }

        [Column(CanBeNull = false)]
        public string SlideShowName
        {
            get
            {
                return slideshowName;
            }
            set
            {
                slideshowName = value;
            }
        }

        /// <summary>
        /// Holds the numeric value of SlideShowDatabase.Timeout; for example, TenSeconds is stored
        /// as 2.
        /// </summary>
        [Column(CanBeNull = false)]
        public uint SlideShowTimeout
        {
            get
            {
                return slideshowTimeout;
            }
            set
            {
                slideshowTimeout = value;
            }
        }

        [Column(CanBeNull = false)]
        public DateTime DateCreated
        {
            get
            {
                return dateCreated;
            }
            set
            {
                dateCreated = value;
            }
        }

        /// <summary>
        /// The row version column lets LINQ to SQL detect concurrent changes to the row when it is
        /// updated or deleted.
        /// </summary>
        [Column(IsVersion = true)]
        private Binary _version;

        private uint slideShowId;
        private string slideshowName;
        private uint slideshowTimeout;
        private DateTime dateCreated;

        public SlideShows()
        {
        }
    }

    [Table]
    public class SlideShowItems
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
        public uint SlideShowItemId
        {
            get
            {
                return slideShowItemId;
            }
            set
            {
                slideShowItemId = value;
            }
        }

        /// <summary>
        /// Refers to SlideShows.SlideShowId. No association is declared, so DeleteSlideShow removes
        /// a show's child rows itself.
        /// </summary>
        [Column(CanBeNull = false)]
        public uint SlideShowID
        {
            get
            {
                return slideShowId;
            }
            set
            {
                slideShowId = value;
            }
        }

        [Column(CanBeNull = false)]
        public uint MediaId
        {
            get
            {
                return mediaId;
            }
            set
            {
                mediaId = value;
            }
        }

        /// <summary>
        /// Holds a MediaClass value as a uint. GetMixedMediaLibraryForSlideShow casts it back and
        /// throws on any class it does not handle.
        /// </summary>
        [Column(CanBeNull = false)]
        public uint MediaType
        {
            get
            {
                return mediaType;
            }
            set
            {
                mediaType = value;
            }
        }

        /// <summary>
        /// Zero-based position of the item within its show. The delete, reorder and
        /// library-building methods treat it as a list index.
        /// </summary>
        [Column(CanBeNull = false)]
        public uint SortOrder
        {
            get
            {
                return sortOrder;
            }
            set
            {
                sortOrder = value;
            }
        }

        [Column(IsVersion = true)]
        private Binary _version;

        private uint slideShowItemId;
        private uint slideShowId;
        private uint mediaId;
        private uint mediaType;
        private uint sortOrder;

        public SlideShowItems()
        {
        }
    }

    public class SlideShowDatabase : DataContext
    {
        //configure database path
        private const string connectionString = "isostore:/SlideShowlists.sdf";

        //used to configure size of slide show timeout
        public enum Timeout {Manual = 0, FiveSecond = 1, TenSeconds = 2, TwentySeconds = 3, Oneminute = 4};

        /// <summary>
        /// DataContext initializes these public Table fields from the mapped entity types when it
        /// is constructed.
        /// </summary>
        public Table<SlideShows> slideshows;
        public Table<SlideShowItems> slideshowItems;

        public SlideShowDatabase()
            : base(connectionString)
        {
            // Creates the schema on first use only, so existing slide shows survive later
            // constructions.
            if (!DatabaseExists())
            {
                CreateDatabase();
            }
        }

        public SlideShows CreateSlideShow(string title, Timeout timeout)
        {
            SlideShows newSlideShow = new SlideShows {SlideShowName = title, SlideShowTimeout = (uint) timeout, DateCreated = DateTime.Now};
            slideshows.InsertOnSubmit(newSlideShow);
            SubmitChanges();
            return newSlideShow;
        }

        /// <summary>
        /// GetSlideShow uses First, so an unknown id throws before any field is changed.
        /// </summary>
        public SlideShows UpdateSlideShow(uint id, string title, Timeout timeout)
        {
            SlideShows updateSlideShow = GetSlideShow(id);
            updateSlideShow.SlideShowName = title;
            updateSlideShow.SlideShowTimeout = (uint)timeout;
           
            SubmitChanges();
            return updateSlideShow;
        }

        /// <summary>
        /// A sortOrder of 0 means append. Any other value is used as given, and existing items are
        /// not shifted to make room for it.
        /// </summary>
        public void AddMediatoSlideShow(uint slideshowID, uint mediaID, uint mediaType,uint sortOrder=0)
        {
           
            // Set the sortOrder to the next position in the list (if sortOrder = 0, it's the default)
            uint newSortOrder = sortOrder;

            if (sortOrder == 0)
            {
                // Count runs the query before the insert, so the new item is not counted. A show
                // with 3 items gives the new item SortOrder 3.
                IQueryable<SlideShowItems> SlideShowEntries = GetMediaIDForSlideShow(slideshowID);
                newSortOrder = (uint)SlideShowEntries.Count();
            }

            SlideShowItems newSlideShowItem = new SlideShowItems { SlideShowID = slideshowID, MediaId = mediaID, MediaType = mediaType, SortOrder = newSortOrder };
            slideshowItems.InsertOnSubmit(newSlideShowItem);
            SubmitChanges();
        }

        
        public IQueryable<SlideShows> GetAllSlideShows()
        {
            IQueryable<SlideShows> slideshowToReturn;
            // Deferred query ordered by identity value; it runs each time it is enumerated.
            slideshowToReturn = from SlideShows mediaItem in slideshows orderby mediaItem.SlideShowId select mediaItem;
            return slideshowToReturn;
        }

        // Iterate each item by sort order
        public IQueryable<SlideShowItems> GetMediaIDForSlideShow(uint slideshowID)
        {
            IQueryable<SlideShowItems> slideshowItemToReturn;
            // Deferred query. Every enumeration, including Count in AddMediatoSlideShow, reads the
            // database again.
            slideshowItemToReturn = from SlideShowItems mediaItem in slideshowItems where mediaItem.SlideShowID == slideshowID orderby mediaItem.SortOrder select mediaItem;
            return slideshowItemToReturn;
        }

        public MediaShareMediaLibrary GetMixedMediaLibraryForSlideShow(uint slideshowID)
        {
           
            MediaShareMediaLibrary MixedMediaLibrary = DatabaseMediaItem.FactoryCreateMixedMediaLibrary();

            IQueryable<SlideShowItems> slideshowItemToReturn = GetMediaIDForSlideShow(slideshowID);

            // Counts the entries dropped so far. Each surviving item's SortOrder is lowered by
            // this count to close the gaps. For stored positions 0, 1, 2 where 1 is missing: 0
            // stays 0, 1 is deleted, and 2 becomes 1.
            uint items_not_found = 0;
 
            MediaShareMediaItem newMediaItem;

            //Need to check that the stored media ids are still valid. (This will be because its an earlier library number. e.g. after a cache refresh)
            String matchMediaIds;

            foreach (var item in slideshowItemToReturn)
            {
                newMediaItem = null;

                //Media id return limited to max 4 chars each time.
                String thisMediaId = MediaComConverters.UInt32ArrayToString( new [] { item.MediaId });
               
                switch ((MediaClass) item.MediaType)
                {
                    case MediaClass.Picture:
                        // The full id list for the class is fetched from the server again for
                        // every item.
                        MediaComBridge.mediaShareInterface.GetZPhotoIds(0, out matchMediaIds);
                        if ( matchMediaIds.IndexOf(thisMediaId,StringComparison.Ordinal) >=0 )
                        { 
                            // The assignment updates the tracked entity's SortOrder and sets the
                            // item's Ordinal in one step.
                            newMediaItem = new ImageItem(item.MediaId) { ShowPlayIcon = false, Ordinal = (item.SortOrder = item.SortOrder - items_not_found)};
                        }
                        break;
                    case MediaClass.Video:
                        MediaComBridge.mediaShareInterface.GetZVideoIds(VideoType.All, 0, out matchMediaIds);
                        if ( matchMediaIds.IndexOf(thisMediaId,StringComparison.Ordinal) >=0 )
                        {
                            newMediaItem = new VideoItem(new ImageItem(item.MediaId)) { ShowPlayIcon = true, Ordinal = (item.SortOrder = item.SortOrder - items_not_found)};
                        }
                        break;
                    case MediaClass.Music:
                        MediaComBridge.mediaShareInterface.GetZMusicSongIds(0, out matchMediaIds);
                        if (matchMediaIds.IndexOf(thisMediaId,StringComparison.Ordinal) >= 0)
                        {
                            newMediaItem = new MusicItem(new ImageItem(item.MediaId)) { ShowPlayIcon = true, Ordinal = (item.SortOrder = item.SortOrder - items_not_found)};
                        }
                        break;
                    default:
                        // An unknown class aborts the whole load before any deletions are
                        // submitted.
                        throw (new NotSupportedException("Don't know how to create media item for media class " + item.MediaType));
                }
                
                if ( newMediaItem != null)
                {
                    MixedMediaLibrary.Add(newMediaItem);
                }
                else
                {
                    //remove from database.
                    slideshowItems.DeleteOnSubmit(item);
                    items_not_found++;
                }
            }

            // Submits only if something was deleted. This also saves the renumbered SortOrders. A
            // DbException is swallowed, so the library is still returned.
            if (items_not_found > 0)
            {
                try
                {
                    SubmitChanges();
                }
                catch (DbException)
                {
                    //carry on!
                }
            }
            return MixedMediaLibrary;
        }

        public SlideShows GetSlideShow(uint slideshowID)
        {
            
            IQueryable<SlideShows> slideshowToReturn;
            slideshowToReturn = from SlideShows slideshowItem in slideshows where slideshowItem.SlideShowId == slideshowID select slideshowItem;
            // First throws InvalidOperationException when no show has this id.
            return slideshowToReturn.First();
        }

        public void DeleteSlideShow(uint slideshowID)
        {
            //delete all associated media items
            IQueryable<SlideShowItems> slideshowItemstoDelete = GetMediaIDForSlideShow(slideshowID);
            // The items and the show are queued separately but committed by a single
            // SubmitChanges.
            slideshowItems.DeleteAllOnSubmit(slideshowItemstoDelete);

            //now delete slide show
            SlideShows slideshowToDelete = GetSlideShow(slideshowID);
            slideshows.DeleteOnSubmit(slideshowToDelete);
            SubmitChanges();
        }

        /// <summary>
        /// deleteItem is a SortOrder position, and later items move down by one. With positions 0
        /// to 3, deleting 1 turns 2 into 1 and 3 into 2. Returns true whenever the submit succeeds,
        /// even if no item matched.
        /// </summary>
        public bool DeleteItemFromSlideShow(uint playlistID, uint deleteItem)
        {
            bool deleted = false;
            IQueryable<SlideShowItems> slideshowItemToList = GetMediaIDForSlideShow(playlistID);
            // Enumeration materializes tracked entities, so the SortOrder edits below are saved by
            // SubmitChanges.
            foreach (var playItem in slideshowItemToList)
            {
                if (playItem.SortOrder == deleteItem)
                {
                    slideshowItems.DeleteOnSubmit(playItem);
                }

                // After the item is deleted end reorder items after delete point
                if (playItem.SortOrder > deleteItem)
                {
                    playItem.SortOrder -= 1;
                }
            }
            try
            {
                SubmitChanges();
                deleted = true;
            }
            catch (DbException)
            {
                //carry on!
            }
            return deleted;
        }


        /*
        * ReorderSlideShow(): Reorganise the playlist by moving one item to position
        * in list.
        * 
        */
        public bool ReorderSlideShow(uint playlistID, uint currentItem, uint movetoItem)
        {
            bool moved = false;
            // ToList fixes the items in SortOrder order, so a list index equals SortOrder while
            // the positions are contiguous from 0.
            List<SlideShowItems> slideshowItemList = GetMediaIDForSlideShow(playlistID).ToList();

            int size = slideshowItemList.Count();

           if (currentItem != movetoItem)
           {
               if (currentItem < movetoItem)
               {
                   // Moving down the list: the items after currentItem, up to movetoItem, shift up
                   // by one. With current 1 and moveto 3, items 2 and 3 become 1 and 2, and item 1
                   // becomes 3.
                   for (int i = (int)currentItem+1; i <= movetoItem; i++)
                   {
                       SlideShowItems slideshowItem = slideshowItemList.ElementAt(i);
                       slideshowItem.SortOrder -= 1;
                   }
               }
               else
               {
                   // Moving up the list: the items from movetoItem to before currentItem shift
                   // down by one. With current 3 and moveto 1, items 1 and 2 become 2 and 3, and
                   // item 3 becomes 1.
                   for (int i = (int)movetoItem; i < currentItem; i++)
                   {
                       SlideShowItems slideshowItem = slideshowItemList.ElementAt(i);
                       slideshowItem.SortOrder += 1;
                   }
               }
               // Changing SortOrder values does not reorder the list, so the original index still
               // finds the moved item.
               SlideShowItems PlaylistItemToChange = slideshowItemList.ElementAt((int) currentItem);
               PlaylistItemToChange.SortOrder = movetoItem;

               try
               {
                   SubmitChanges();
                   moved = true;
               }
               catch (DbException)
               {

                   //carry on.
               }
           }
            // False when the positions are equal or when the submit throws a DbException.
            return moved;

        }

    }
}
