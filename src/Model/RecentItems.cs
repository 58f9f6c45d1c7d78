/*
 * Keeps a short list of recently used media items (images, videos and music) both in memory and as
 * rows in a LINQ to SQL database. GetRecentItems loads the rows once, checks each against the ids
 * the phone's media interface reports, deletes rows whose media is gone and caches the result in
 * currentMediaLib. Later calls return that cache. AddRecentItem makes sure the cache is loaded,
 * rebuilds it with the new item at the front and writes a matching row. While it does so, dbLocked
 * makes readers get the previous list, lastReturnedMediaLib. Database writes are serialized with a
 * Monitor on the database object, and Bounce empties or recreates the database when reading it
 * fails with one particular error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MediaSharing;
using System.IO;
using System.Windows.Media;
using DlnaApplication.Utils;
using System.Threading;
using System.Runtime.InteropServices;
using System.Data.Common;

namespace DlnaApplication.Model
{
    /// <summary>
    /// A single shared instance, reached through Instance(), owns the database context and the
    /// cached lists.
    /// </summary>
    public class RecentItems : IDisposable
    {
        /// <summary>
        /// Created on the first call to Instance and kept for the life of the process.
        /// </summary>
        private static RecentItems singletonInstance;
        /// <summary>
        /// The cap of seven holds for both the in-memory list and the number of database rows kept.
        /// </summary>
        private const uint kNumberOfRecentItems = 7;
        /// <summary>
        /// Used only by NumberOfRecentsForMediaClass, which reports a smaller count for video.
        /// </summary>
        private const uint kNumberOfVideoRecentItems = 3;        
        /// <summary>
        /// Holds the raw id string from each of the three id queries in GetRecentItems, and is
        /// overwritten by each one.
        /// </summary>
        private string mediaIdString;
        /// <summary>
        /// Ids of the media currently on the device, parsed in GetRecentItems. If a query throws,
        /// an array keeps its earlier value, or null.
        /// </summary>
        private uint[] imageIds;
        private uint[] videoIds;
        private uint[] musicIds;
        private RecentItemDatabase recentItemsDatabase;
        /// <summary>
        /// The list handed to readers while dbLocked is set. After a database load it is the same
        /// object as currentMediaLib.
        /// </summary>
        MediaShareMediaLibrary lastReturnedMediaLib = null;
        /// <summary>
        /// The live list, most recent first. It stays null until the first load, and while it is
        /// null GetRecentItems reads the database.
        /// </summary>
        MediaShareMediaLibrary currentMediaLib = null;
        /// <summary>
        /// Set while AddRecentItem rebuilds currentMediaLib, so GetRecentItems returns the snapshot
        /// instead of a list being changed.
        /// </summary>
        bool dbLocked = false;
        /// <summary>
        /// Get the singleton instance of the RecentItems class
        /// </summary>
        /// <returns></returns>
        public static RecentItems Instance()
        {
            // If the singleton instance has not been created, create it.
            if (singletonInstance == null)
            {
                // No lock guards this check, so the instance is created by whichever caller gets
                // here first.
                singletonInstance = new RecentItems();
            }
            return singletonInstance;
        }
        /// <summary>
        /// Constructor for the RecentItems singleton
        /// </summary>
        private RecentItems()
        {
            // One database context serves the whole lifetime of the singleton and is released only
            // by Dispose.
            recentItemsDatabase = new RecentItemDatabase();
        }

        /// <summary>
        /// Add a recently selected item to the list of recent items
        /// </summary>
        /// <param name="recentItem"></param>
        public void AddRecentItem(MediaItemBase recentItem)
        {
            // The three caught exception kinds are swallowed, so a failing add can update the
            // in-memory list but not the database. Either way dbLocked is cleared afterwards.
            try
            {
                if (currentMediaLib == null)
                {
                    // Not read from the database yet: read it first, so the new item joins the stored ones
                    MediaShareMediaLibrary storedMedia;
                    // Called only for its side effect of filling currentMediaLib from the
                    // database, so the new item joins the stored ones instead of replacing them;
                    // the out value is ignored.
                    GetRecentItems(out storedMedia);
                }
                /* Only one thread at a time thank you */
                lastReturnedMediaLib = currentMediaLib;
                // The old list stays readable through lastReturnedMediaLib. The new list is built
                // as a copy, so changes below never alter a list a reader already holds.
                dbLocked = true;
                currentMediaLib = DatabaseMediaItem.FactoryCreateMixedMediaLibrary();
                foreach (MediaItemBase mi in lastReturnedMediaLib)
                {
                    currentMediaLib.Add(mi);
                }

                // Xna image items of the two photo types are stored with their ImageStream as the
                // saved image. Other Xna image items are stored without image data.
                if (recentItem is XnaImageItem)
                {
                    if (recentItem.MediaType == MediaItemBase.MediaExtendedType.Photo
                        || recentItem.MediaType == MediaItemBase.MediaExtendedType.IntegratedPhoto)
                    {
                        AddToRecentsList(recentItem);
                        AddRecentItemToDB(MediaItemBase.ClassType.Image, recentItem.MediaId, 0, recentItem.RotationAngle, recentItem.AspectRatio, recentItem.ImageStream);
                    }
                    else
                    {
                        AddToRecentsList(recentItem);
                        AddRecentItemToDB(MediaItemBase.ClassType.Image, recentItem.MediaId, 0, recentItem.RotationAngle, recentItem.AspectRatio, null);
                    }
                }
                else if ((recentItem.MediaType == MediaItemBase.MediaExtendedType.Photo)
                    || (recentItem.MediaType == MediaItemBase.MediaExtendedType.IntegratedPhoto))
                {
                    AddToRecentsList(recentItem);
                    ImageSourceConverter ISC = new ImageSourceConverter();
                    MemoryStream ms = (MemoryStream)ISC.ConvertTo(((MediaShareMediaItem)recentItem).Thumbnail.Source, typeof(MemoryStream));
                    AddRecentItemToDB(recentItem.Class, recentItem.MediaId, 0, recentItem.RotationAngle, recentItem.AspectRatio, ms);
                }
                else if (recentItem.MediaType == MediaItemBase.MediaExtendedType.Video)
                {
                    // A video that is not a VideoItem is added neither to the list nor to the
                    // database.
                    VideoItem videoItem = recentItem as VideoItem;
                    if (videoItem != null)
                    {
                        AddToRecentsList(recentItem);
                        AddRecentItemToDB(recentItem.Class, videoItem.MediaId, videoItem.Length, recentItem.RotationAngle, recentItem.AspectRatio, videoItem.ImageStream);
                    }
                }
                else if (recentItem.MediaType == MediaItemBase.MediaExtendedType.Music)
                {
                    MusicItem musicItem = recentItem as MusicItem;
                    // Music with a nonzero length is stored with that length. With length zero,
                    // only an XnaMusicItem is stored, always under the Music class.
                    if (musicItem.Length != 0)
                    {
                        AddToRecentsList(recentItem);
                        AddRecentItemToDB(recentItem.Class, recentItem.MediaId, musicItem.Length, recentItem.RotationAngle, recentItem.AspectRatio, null);
                    }
                    else
                    {
                        XnaMusicItem xnaMusicItem = recentItem as XnaMusicItem;
                        if (xnaMusicItem != null)
                        {
                            AddToRecentsList(recentItem);
                            AddRecentItemToDB(MediaItemBase.ClassType.Music, recentItem.MediaId, xnaMusicItem.Length, recentItem.RotationAngle, recentItem.AspectRatio, null);
                        }
                    }
                }
            }
            catch (System.NullReferenceException nre)
            {
            }
            catch (System.Data.Common.DbException dbe)
            {
            }
            catch (System.NotImplementedException nie)
            {
            }
            // Cleared only after the try and its catches, so readers go back to the live list once
            // the rebuild ends.
            dbLocked = false;
        }

        /// <summary>
        /// Moves the item to the front of currentMediaLib and trims the list. For example, with 7
        /// items and a new id, the insert makes 8, the loop removes index 7 and 7 remain. If the id
        /// is already listed, that entry is removed before the insert, so the count stays the same.
        /// </summary>
        private void AddToRecentsList(MediaItemBase mediaItem)
        {
            if (currentMediaLib != null && mediaItem != null)
            {
                foreach (MediaItemBase mi in currentMediaLib)
                {
                    if (mi.MediaId == mediaItem.MediaId)
                    {
                        currentMediaLib.Remove(mi);
                        // Leaving the loop at once is required, because the foreach cannot go on
                        // over a list that was just changed.
                        break;
                    }
                }
                currentMediaLib.Insert(0, mediaItem);
                for (int index = (int)kNumberOfRecentItems; index < currentMediaLib.Count; index++)
                {
                    currentMediaLib.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// The saved row mirrors the in-memory change: any older rows with the same media id are
        /// deleted, a new row is inserted, and the oldest rows are trimmed to the cap. Higher
        /// OrdinalId is treated as newer throughout this class.
        /// </summary>
        private void AddRecentItemToDB(MediaItemBase.ClassType classType, uint mediaId, uint length, int angle, double ratio, Stream data)
        {
            /* Only one thread at a time thank you */
            uint mediaItemLimit = kNumberOfRecentItems;
            // Serializes database writes on the context object. The finally block always releases
            // the lock, even when a step throws.
            Monitor.Enter(recentItemsDatabase);

            try
            {
                /* Search for existing (previous) item of same id that should now be removed */
                var existingMediaItemQuery = from DatabaseMediaItem mediaItem in recentItemsDatabase.recentItemsList
                                             where (mediaItem.MediaId.Equals(mediaId))
                                             orderby mediaItem.OrdinalId descending
                                             select mediaItem;
                // Count() and the foreach each run the query against the database.
                if (existingMediaItemQuery.Count() > 0)
                {
                    foreach (DatabaseMediaItem foundExistingMediaItem in existingMediaItemQuery)
                    {
                        recentItemsDatabase.recentItemsList.DeleteOnSubmit(foundExistingMediaItem);
                    }
                    // Submitted before the insert, so a repeated item ends up with a single row.
                    recentItemsDatabase.SubmitChanges();
                }

                /* Create a new item for the list and add it to the database */
                DatabaseMediaItem newMediaItem = new DatabaseMediaItem(classType, mediaId);

                /* Include the length, angle and ratio */
                newMediaItem.MediaLength = length;
                newMediaItem.RotationAngle = angle;
                newMediaItem.AspectRatio = ratio;
                if (data != null)
                {
                    // The position is rewound before copying so the whole stream is saved, and
                    // again afterwards so the caller's stream reads from the start.
                    data.Position = 0;
                    newMediaItem.SavedImage = MediaComConverters.MSToByteArray(data);
                    data.Position = 0;
                }
                recentItemsDatabase.recentItemsList.InsertOnSubmit(newMediaItem);
                // Submitted on its own so the count below includes the new row.
                recentItemsDatabase.SubmitChanges();

                /* Clean up if necessary */
                if (recentItemsDatabase.recentItemsList.Count() > mediaItemLimit)
                {
                    var oldMediaItemQuery = from DatabaseMediaItem mediaItem in recentItemsDatabase.recentItemsList
                                             orderby mediaItem.OrdinalId
                                             select mediaItem;
                    // For example, 8 rows with a limit of 7 gives 1, so only the row with the
                    // lowest OrdinalId is deleted before the loop breaks.
                    long numberToDelete = oldMediaItemQuery.Count() - mediaItemLimit;
                    {
                        foreach (DatabaseMediaItem foundOldestMediaItem in oldMediaItemQuery)
                        {
                            recentItemsDatabase.recentItemsList.DeleteOnSubmit(foundOldestMediaItem);
                            numberToDelete--;
                            if (numberToDelete == 0)
                            {
                                break;
                            }
                        }
                        recentItemsDatabase.SubmitChanges();
                    }
                }
            }
            finally
            {
                Monitor.Exit(recentItemsDatabase);
            }
        }

        /// <summary>
        /// Returns false when no list can be given, either because a rebuild is running and no
        /// snapshot exists yet, or because of a database error that did not lead to a reset.
        /// Otherwise it returns true.
        /// </summary>
        public bool GetRecentItems(out MediaShareMediaLibrary recentMedia)
        {
            bool completeRetrieval = true;
            // While AddRecentItem is rebuilding, the caller gets the last snapshot, which may be
            // null.
            if (dbLocked)
            {
                recentMedia = lastReturnedMediaLib;
                completeRetrieval = (lastReturnedMediaLib != null);
            }
            else if (currentMediaLib != null)
            {
                // Once loaded, the cache is returned as it is, and the database is not read again.
                recentMedia = currentMediaLib;
            }
            else
            {
                if (currentMediaLib == null)
                {
                    // Filled with the same items as recentMedia. That keeps the cache set even
                    // when recentMedia stays null because nothing matched.
                    currentMediaLib = DatabaseMediaItem.FactoryCreateMixedMediaLibrary();
                }
                /* Get all recent items, most recent first */
                var allRecentMediaItems = from DatabaseMediaItem mediaItem in recentItemsDatabase.recentItemsList
                                          orderby mediaItem.OrdinalId descending
                                          select mediaItem;
                recentMedia = null;
                int databaseItemCount = 0;
                // The count comes back as positive for rows present, 0 for an empty, unavailable
                // or reset database, and -1 for any other database error.
                BounceDatabaseIfNeeded(out databaseItemCount, allRecentMediaItems);
                // Without the media interface, no rows are checked, so the cache stays empty and
                // recentMedia stays null.
                if (databaseItemCount > 0 && MediaSharing.MediaComBridge.mediaShareInterface != null)
                {
                    uint numberOfRecentsAdded = 0;
                    bool mediaIdsRead = true;
                    /* Get list of all media items currently on the phone */
                    try
                    {
                        // Each query overwrites mediaIdString, so it is parsed into its array
                        // straight away.
                        MediaSharing.MediaComBridge.mediaShareInterface.GetZPhotoIds(0, out mediaIdString);
                        imageIds = MediaComConverters.StringToArrayUInt32(mediaIdString);
                        MediaSharing.MediaComBridge.mediaShareInterface.GetZVideoIds(VideoType.All, 0, out mediaIdString);
                        videoIds = MediaComConverters.StringToArrayUInt32(mediaIdString);
                        MediaSharing.MediaComBridge.mediaShareInterface.GetZMusicSongIds(0, out mediaIdString);
                        musicIds = MediaComConverters.StringToArrayUInt32(mediaIdString);
                    }
                    catch (COMException exc)
                    {
                        // Which items are on the phone is not known: none is deleted from the database
                        mediaIdsRead = false;
                    }
                    /* Cycle through MediaItem array, get the actual items and add them to the list */
                    foreach (DatabaseMediaItem databaseMediaItem in allRecentMediaItems)
                    {
                        // Rows beyond the first seven matching ones are neither checked nor
                        // deleted.
                        if (numberOfRecentsAdded >= kNumberOfRecentItems)
                        {
                            completeRetrieval = true;
                            break;
                        }
                        try
                        {
                            bool validRecentDatabaseItem = true;
                            bool isItemInZune = false;
                            // The row is turned into a media item, and its class decides which id
                            // array it is checked against.
                            MediaItemBase zuneMediaItem = databaseMediaItem.FactoryCreate(validRecentDatabaseItem);
                            if (zuneMediaItem.Class == MediaItemBase.ClassType.Image && imageIds != null)
                            {
                                for (int imageIndex = 0; !isItemInZune && imageIndex < imageIds.Length; imageIndex++)
                                {
                                    if (zuneMediaItem.MediaId == imageIds[imageIndex])
                                    {
                                        isItemInZune = true;
                                    }
                                }
                            }
                            if (zuneMediaItem.Class == MediaItemBase.ClassType.Video && videoIds != null)
                            {
                                ((VideoItem)zuneMediaItem).Length = databaseMediaItem.MediaLength;
                                // A linear scan that stops at the first matching id.
                                for (int videoIndex = 0; !isItemInZune && videoIndex < videoIds.Length; videoIndex++)
                                {
                                    if (zuneMediaItem.MediaId == videoIds[videoIndex])
                                    {
                                        isItemInZune = true;
                                    }
                                }
                            }
                            if (zuneMediaItem.Class == MediaItemBase.ClassType.Music && musicIds != null)
                            {
                                ((MusicItem)zuneMediaItem).Length = databaseMediaItem.MediaLength;
                                for (int musicIndex = 0; !isItemInZune && musicIndex < musicIds.Length; musicIndex++)
                                {
                                    if (zuneMediaItem.MediaId == musicIds[musicIndex])
                                    {
                                        isItemInZune = true;
                                    }
                                }
                            }
                            // Items still on the device go into both lists and count toward the
                            // cap of seven.
                            if (isItemInZune)
                            {
                                if (recentMedia == null)
                                {
                                    recentMedia = DatabaseMediaItem.FactoryCreateMixedMediaLibrary();
                                }
                                recentMedia.Add(zuneMediaItem);
                                currentMediaLib.Add(zuneMediaItem);
                                numberOfRecentsAdded++;
                            }
                            else if (mediaIdsRead)
                            {
                                // Only when all id lists were read does a missing item lose its
                                // database row. Each deletion is submitted at once.
                                recentItemsDatabase.recentItemsList.DeleteOnSubmit(databaseMediaItem);
                                recentItemsDatabase.SubmitChanges();
                            }
                        }
                        catch (NullReferenceException nre)
                        {
                            // A row that throws one of these exceptions is skipped and does not
                            // count toward the seven.
                            DebugUtils.printExceptionToTrace("Unable to add Media", nre);
                        }
                        catch (System.Data.Common.DbException dbe)
                        {
                        }
                        catch (System.OverflowException oe)
                        {
                        }
                    }
                }
                else if (databaseItemCount < 0)
                {
                    // Unlike an empty database, a database error makes the method report an
                    // incomplete retrieval.
                    completeRetrieval = false;
                }
                // Readers that arrive during the next AddRecentItem will see this freshly loaded
                // list.
                lastReturnedMediaLib = currentMediaLib;
            }
            return completeRetrieval;
        }

        /// <summary>
        /// Calling First after Count makes the database read a row, so errors in reading row data
        /// surface here and not later in the caller's loop.
        /// </summary>
        private void BounceDatabaseIfNeeded(out int databaseItemCount, IQueryable<DatabaseMediaItem> mediaItemSelection)
        {
            try
            {
                databaseItemCount = mediaItemSelection.Count();
                if (databaseItemCount > 0)
                {
                    var blankOutExceptionDetector = mediaItemSelection.First();
                }
            }
            catch (InvalidOperationException ioe)       // Database not available
            {
                databaseItemCount = 0;
            }
            catch (System.Data.Common.DbException de)
            {
                int hResult = de.ErrorCode;
                int winCode = AppUtils.GetWindowsErrorCodeFromHResult(hResult);
                DebugUtils.printExceptionToTrace("System Exception in accessing database", de);
                databaseItemCount = -1;
                // Only for this one Windows error code is the database reset. The count is then
                // set to 0, so the caller goes on with an empty list instead of reporting failure.
                if (winCode.CompareTo(16389) == 0)
                {
                    Bounce();
                    databaseItemCount = 0;
                }
            }
        }

        /// <summary>
        /// Deletes every row. If even that fails with a database error, the database is dropped and
        /// created again empty.
        /// </summary>
        public void Bounce()
        {
            try
            {
                recentItemsDatabase.recentItemsList.DeleteAllOnSubmit(recentItemsDatabase.recentItemsList);
                recentItemsDatabase.SubmitChanges();
            }
            catch (System.Data.Common.DbException de)
            {
                recentItemsDatabase.DeleteDatabase();
                recentItemsDatabase.CreateDatabase();
            }
        }

        /// <summary>
        /// Gives the number of recent items for a media class: three for Video and seven for any
        /// other class.
        /// </summary>
        public static uint NumberOfRecentsForMediaClass(MediaItemBase.ClassType mediaClass)
        {
            uint numberOfRecentsForClass = kNumberOfRecentItems;
            if (mediaClass == MediaItemBase.ClassType.Video)
            {
                numberOfRecentsForClass = kNumberOfVideoRecentItems;
            }
            return numberOfRecentsForClass;
        }

        /// <summary>
        /// Only managed resources are freed, and only when disposing is true. With false, nothing
        /// happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // free managed resources
                recentItemsDatabase.Dispose();
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Stops the runtime from calling a finalizer for this object, since Dispose has
            // already done the cleanup.
            GC.SuppressFinalize(this);
        }

    }
}
