/*
 * Runs picture, album, favorite and song loading and media-id matching jobs one at a time on a
 * BackgroundWorker. The jobs come from a FIFO queue that RequestWorker fills and the completion
 * handler drains. Each job's XnaBwWorkArg is passed as the worker argument and returned as its
 * result, so the completion handler can raise onLoadState and, for favorites and id-matching jobs,
 * onMediaIdsReady. Jobs read from the XNA MediaLibrary or from the media sharing COM interface;
 * the COM calls go through callMediaShareInterface under a named mutex with retries. Image loading
 * and item removal for favorites are posted to the UI dispatcher. Picture syncing hands its source
 * library from registration to the copy step through the bwArg field.
 */
namespace DlnaApplication.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using Microsoft.Phone;
    using Microsoft.Xna.Framework.Media;

    /// <summary>
    /// Ui thread services used by the XNA worker thread.
    /// </summary>
    public class XnaBackgroundWorker : IDisposable
    {
        /// <summary>
        /// Selects which media sharing call callMediaShareInterface makes; each value maps to one
        /// case of its switch.
        /// </summary>
        private enum MediaShareInterfaceID
        {
            GetZPhotoFavoriteIds,
            GetImage,
            GetZPhotoIds,
            GetZPhotos,
            GetZPhotoAlbumIds,
            GetZPhotoAlbums,
            GetZMusicSongIds,
            GetZMusicSongs
        }

        /// <summary>
        /// Enumeration of all possible background tasks.
        /// </summary>
        public enum XnaBwWorkType
        {
            loadPictures,
            loadAlbums,
            loadFavorites,
            matchPictureId,
            matchAlbumId,
            syncXnaPictures,
            refreshFavorites,
            loadSongs,
            matchSongId,
            /// <summary>
            /// Never queued: RequestWorker handles it directly by emptying the queue and cancelling
            /// the running job.
            /// </summary>
            stopWorks
        }

        /// <summary>
        /// Delegate used to load a picture from the media sharing service on the ui thread.
        /// </summary>
        private delegate void GetPictureFromMediaSharingDelegate(uint mediaId);

        /// <summary>
        /// Delegate used by ui thread to remove multiple items from a media library collection without
        ///  to dead lock the ui thread.
        /// </summary>
        /// <param name="removeItems">A list of media items that should be removed.</param>
        private delegate void RemovePicturesDelegate(IList<MediaItemBase> removeItems);

        /// <summary>
        /// Parent library that every job fills, matches ids in or removes items from; jobs cast its
        /// items to the item type they expect.
        /// </summary>
        private XnaMediaLibrary library;
        private BackgroundWorker worker;
        /// <summary>
        /// Holds the syncXnaPictures argument from worker_RegisterSyncPicture until
        /// worker_DoSyncPictures runs, which may be later from sourceLibrary_OnLoadState; reset to
        /// null after each sync.
        /// </summary>
        private XnaBwWorkArg bwArg;
        /// <summary>
        /// Pending jobs in request order; only one is handed to the BackgroundWorker at a time.
        /// </summary>
        private Queue<XnaBwWorkArg> queue;
        /// <summary>
        /// Serialises media sharing calls in callMediaShareInterface; being named, it is shared
        /// with every other mutex opened under the same name, not just this instance.
        /// </summary>
        private Mutex workerMutex;
        /// <summary>
        /// True from the moment RequestWorker starts a run until the completion handler finds the
        /// queue empty, so new requests only enqueue while a chain of jobs is in progress.
        /// </summary>
        private bool backgroundworkerStarted;
        /// <summary>
        /// Receives the second output of callMediaShareInterface when a call has no use for it.
        /// </summary>
        private string dummyString;

        /// <summary>
        /// Event raised by the background thread if we have new Media Ids.
        /// </summary>
        public event EventHandler onMediaIdsReady;

        /// <summary>
        /// Event raised by the background thread in the event of a loaded state.
        /// </summary>
        public event EventHandler onLoadState;

        /// <summary>
        /// Initializes a new instance of the XnaBackgroundWorker class.
        /// </summary>
        /// <param name="lib">Parent media library.</param>
        public XnaBackgroundWorker(XnaMediaLibrary lib)
        {
            library = lib;

            queue = new Queue<XnaBwWorkArg>();
            // Created without initial ownership, so the first WaitOne in callMediaShareInterface
            // acquires it.
            workerMutex = new Mutex(false, "PlayTo.XnaBackgroundWorker.Mutex");

            worker = new BackgroundWorker();
            // Required for CancelAsync in the stopWorks path; the job methods poll
            // CancellationPending and return false to mark the run cancelled.
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
        }

        /// <summary>
        /// Disposes the used resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the used resources depending on the disposing.
        /// </summary>
        /// <param name="disposing">Boolean value indicating whether the function should free the allocated resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only managed cleanup is done, and only when called from Dispose(); the
            // BackgroundWorker itself is not disposed here.
            if (disposing)
            {
                if (queue != null)
                {
                    queue.GetEnumerator().Dispose();
                }

                if (workerMutex != null)
                {
                    workerMutex.Dispose();
                }
            }
        }

        /// <summary>
        /// Request to start a background task.
        /// If multi request-types should be carried out several times -> enqueue.
        /// </summary>
        /// <param name="type">Background work type as XnaBwWorkType.</param>
        /// <param name="obj">Specified as either...
        ///     XnaImageLibrary - if syncXnaPictures.
        ///     PictureCollection - if loadPictures.
        ///     PictureAlbum - if loadAlbums.
        /// </param>
        public void RequestWorker(XnaBwWorkType type, object obj = null)
        {
            switch (type)
            {
                // Clearing first means the completion handler of the cancelled job finds nothing
                // left and resets backgroundworkerStarted.
                case XnaBwWorkType.stopWorks:
                    queue.Clear();
                    if (worker.IsBusy)
                    {
                        worker.CancelAsync();
                    }

                    break;

                default:
                    queue.Enqueue(new XnaBwWorkArg(type, obj));

                    // Starts a run only when nothing is running and no chain is active; otherwise
                    // the job waits until worker_RunWorkerCompleted dequeues it. For example,
                    // three quick requests start the first and queue the other two.
                    if (!worker.IsBusy && !backgroundworkerStarted)
                    {
                        RunWorkerFromQueue();
                        // Set after the run is started; stays true until the queue is drained in
                        // worker_RunWorkerCompleted.
                        backgroundworkerStarted = true;
                    }

                    break;
            }
        }

        /// <summary>
        /// Gets a XnaBwWorkerArg object from the queue and starts
        /// the background worker.
        /// </summary>
        private void RunWorkerFromQueue()
        {
            worker.RunWorkerAsync(queue.Dequeue());
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Events fire only for jobs that ran to the end; a cancelled or failed job is skipped,
            // and e.Result is read only inside this branch.
            if (!e.Cancelled && e.Error == null)
            {
                // Invoke when loaded state is reached
                if (onLoadState != null)
                {
                    onLoadState(this, e);
                }

                // The result is the same XnaBwWorkArg that worker_DoWork received, so its type
                // tells which job just finished.
                XnaBwWorkArg arg = e.Result as XnaBwWorkArg;

                switch (arg.type)
                {
                    case XnaBwWorkType.loadFavorites:
                    case XnaBwWorkType.matchPictureId:
                    case XnaBwWorkType.matchAlbumId:
                        // Invoke when new media ids has arrived
                        RaiseMediaIdsReady(e);

                        break;
                }
            }

            // Chains the next job from the completion handler, so queued jobs run strictly one
            // after another in FIFO order.
            if (queue.Count > 0)
            {
                RunWorkerFromQueue();
            }
            else
            {
                backgroundworkerStarted = false;
            }
        }

        /// <summary>
        /// Raises the onMediaIdsReady event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void RaiseMediaIdsReady(EventArgs e)
        {
            if (onMediaIdsReady != null)
            {
                onMediaIdsReady(this, e);
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            XnaBwWorkArg arg = (XnaBwWorkArg)e.Argument;
            // Stored before any work so every job that completes normally reports its type to
            // worker_RunWorkerCompleted.
            e.Result = arg;

            switch (arg.type)
            {
                case XnaBwWorkType.loadPictures:
                case XnaBwWorkType.loadAlbums:
                case XnaBwWorkType.loadFavorites:
                    // A false return means CancellationPending was seen; setting e.Cancel makes
                    // the completion handler skip onLoadState and onMediaIdsReady.
                    if (!worker_DoLoadPictures(arg))
                    {
                        e.Cancel = true;
                        return;
                    }

                    break;
                case XnaBwWorkType.matchPictureId:
                    if (!worker_DoMatchMediaId(sender))
                    {
                        e.Cancel = true;
                        return;
                    }

                    break;
                case XnaBwWorkType.matchAlbumId:
                    // The argument must be a boxed uint holding the parent album id passed to
                    // GetZPhotoAlbumIds; any other data type throws here.
                    if (!worker_DoMatchAlbumId(sender, (uint)arg.data))
                    {
                        e.Cancel = true;
                        return;
                    }

                    break;
                case XnaBwWorkType.syncXnaPictures:
                    // Never cancels; the sync may run now or be deferred to an event from the
                    // source library.
                    worker_RegisterSyncPicture(e);
                    break;
                case XnaBwWorkType.refreshFavorites:
                    worker_DoRefreshLibrary(arg);
                    break;
                case XnaBwWorkType.loadSongs:
                    if (!worker_DoLoadSongs(arg))
                    {
                        e.Cancel = true;
                        return;
                    }

                    break;
                case XnaBwWorkType.matchSongId:
                    if (!worker_DoMatchSongMediaId(sender))
                    {
                        e.Cancel = true;
                        return;
                    }

                    break;
            }
        }

        /// <summary>
        /// Fills the library from the XNA MediaLibrary for pictures and albums, or from media
        /// sharing ids for favorites. It returns false only when a cancellation is seen during the
        /// album or favorites loops; loadPictures has no cancellation check.
        /// </summary>
        private bool worker_DoLoadPictures(XnaBwWorkArg arg)
        {
            bool retVal = true;
            switch (arg.type)
            {
                case XnaBwWorkType.loadPictures:
                    // With no data supplied, the whole device picture collection is loaded; the
                    // chosen collection is written back into arg.data.
                    if (arg.data == null)
                    {
                        MediaLibrary lib = new MediaLibrary();
                        arg.data = lib.Pictures;
                    }

                    PictureCollection collection = arg.data as PictureCollection;
                    // Items are added directly from the worker thread, unlike albums and
                    // favorites, which go through the dispatcher.
                    foreach (var p in collection)
                    {
                        library.Add(new XnaImageItem(p));
                    }

                    break;
                case XnaBwWorkType.loadAlbums:
                    if (arg.data == null)
                    {
                        MediaLibrary lib = new MediaLibrary();
                        arg.data = lib.RootPictureAlbum;
                    }

                    PictureAlbum root = arg.data as PictureAlbum;

                    // True when there is no root or the root has no grandparent album; while true
                    // the Sample Pictures lookup below is skipped.
                    bool isWP7_5 = (root == null || root.Parent == null || root.Parent.Parent == null);
                    bool existCCameraRoll = false;
                    bool existSavedPictures = false;
                    bool existFavoritePictures = false;
                    if (root != null)
                    {
                        foreach (var child in root.Albums)
                        {
                            if (worker.CancellationPending)
                            {
                                retVal = false;
                                break;
                            }

                            if (!existFavoritePictures)
                            {
                                // The assignment inside the condition skips only the first album
                                // named Favorite Pictures; after that the flag is true and later
                                // albums of that name are treated normally.
                                if (existFavoritePictures = child.Name.Equals("Favorite Pictures"))
                                {
                                    continue;
                                }
                            }

                            // Empty albums, with neither pictures nor sub-albums, are not added.
                            if (child.Pictures.Count > 0 || child.Albums.Count > 0)
                            {
                                var album = new XnaAlbumItem(child);

                                // Only a Sample Pictures album with exactly nine pictures triggers
                                // the media sharing lookup; any other album falls to the renaming
                                // branch below.
                                if (!isWP7_5 && child.Name.Equals("Sample Pictures") && child.Pictures.Count == 9)
                                {
                                    // check if this are the WP7 sample pictures or windows imaging sample pictures
                                    try
                                    {
                                        string mediaIds = null;
                                        // Calls the COM interface directly rather than through
                                        // callMediaShareInterface, so there is no mutex and no
                                        // retry here; a COMException is only logged.
                                        MediaSharing.MediaComBridge.mediaShareInterface.GetZPhotoAlbumIds(0, out mediaIds);
                                        if (mediaIds != null)
                                        {
                                            string idString = new string(mediaIds.ToCharArray());
                                            List<uint> albumIds = new List<uint>(DlnaApplication.Utils.MediaComConverters.StringToArrayUInt32(idString));
                                            // Passes the whole id string with its parsed count to
                                            // fetch the album names, which are then searched as
                                            // one string.
                                            MediaSharing.MediaComBridge.mediaShareInterface.GetZPhotoAlbums(idString, albumIds.Count, out mediaIds);
                                            if (mediaIds != null)
                                            {
                                                idString = new string(mediaIds.ToCharArray());
                                                // On a match the album gets the localized name, and
                                                // isWP7_5 turns true so no later album repeats this
                                                // lookup.
                                                if (idString.Contains(DlnaApplication.Utils.Constants.SamplePicturesGuid))
                                                {
                                                    album.AlbumName = DlnaApplication.L10n.AppResources.NwwpDLNAPictures7AlbumNameTextBlockText;
                                                    isWP7_5 = true;
                                                }
                                            }
                                        }
                                    }
                                    catch (COMException e)
                                    {
                                        System.Diagnostics.Debug.WriteLine(e.StackTrace);
                                    }
                                }
                                else
                                {
                                    // Replace path/file name with a better alternative
                                    if (!existCCameraRoll && child.Name.Equals("Camera Roll"))
                                    {
                                        // Only the first Camera Roll and the first Saved Pictures
                                        // albums are renamed; worker_DoMatchAlbumId later maps
                                        // these localized names back to the GUID constants.
                                        album.AlbumName = DlnaApplication.L10n.AppResources.NwwpDLNAPicturesAlbumNameTextBlockText;
                                        existCCameraRoll = true;
                                    }
                                    else if (!existSavedPictures && child.Name.Equals("Saved Pictures"))
                                    {
                                        album.AlbumName = DlnaApplication.L10n.AppResources.NwwpDLNAPicturesSavedPicturesAlbumNameTextBlockText;
                                        existSavedPictures = true;
                                    }
                                }

                                // Albums are added on the UI thread, unlike the pictures in
                                // loadPictures.
                                library.AddByDispatcher(album);
                            }
                        }

                        // Posted after the loop even when it was left through cancellation, as
                        // long as a root album exists.
                        library.AddByDispatcher(null);
                    }

                    break;
                case XnaBwWorkType.loadFavorites:
                    int ts = Performance.StartTiming("loadFavorites", true);
                    string favoriteIds;
                    // Favorite ids come back as one string that is parsed into uints; a null or
                    // empty string adds nothing and still returns true.
                    callMediaShareInterface(MediaShareInterfaceID.GetZPhotoFavoriteIds, 0, 0, null, out favoriteIds, out this.dummyString);
                    if (favoriteIds != null && favoriteIds.Length > 0)
                    {
                        var ids = new List<uint>(DlnaApplication.Utils.MediaComConverters.StringToArrayUInt32(favoriteIds));

                        if (ids != null)
                        {
                            for (int i = 0; i < ids.Count; i++)
                            {
                                if (this.worker.CancellationPending)
                                {
                                    retVal = false;
                                    break;
                                }

                                // Each image is fetched and added on the UI thread, so this loop
                                // only queues the work and does not wait for it.
                                this.GetPictureFromMediaSharingDispatcher(ids[i]);
                                // Pauses 10 ms between posts; 50 favorites therefore add about
                                // half a second to this job.
                                Thread.Sleep(10);
                            }
                        }
                    }

                    Performance.MarkAndRemoveTiming(ts, "loadFavorites");
                    break;
                default:
                    break;
            }

            return retVal;
        }

        private void GetPictureFromMediaSharingDispatcher(uint mediaId)
        {
            Deployment.Current.Dispatcher.BeginInvoke(new GetPictureFromMediaSharingDelegate(GetPictureFromMediaSharing), new object[] { mediaId });
        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher. It builds one library item per media id,
        /// using a decoded thumbnail when image data is returned and a bundled album icon
        /// otherwise, so every id yields exactly one item.
        /// </summary>
        private void GetPictureFromMediaSharing(uint mediaId)
        {
            int ts = Performance.StartTiming("GetPictureFromMediaSharing", true);
            string ret = string.Empty;

            // Goes through the mutex and may block this thread for about three seconds if all
            // three tries fail.
            callMediaShareInterface(MediaShareInterfaceID.GetImage, mediaId, 0, null, out ret, out this.dummyString);
            if (ret != null && ret.Length > 0)
            {
                var ms = DlnaApplication.Utils.MediaComConverters.StringToMS(ret);
                ms.Position = 0;
                // Decodes the JPEG data at a maximum of 100 by 100 pixels; the stream is rewound
                // first because decoding starts from the current position.
                var bm = PictureDecoder.DecodeJpeg(ms, 100, 100);
                ms.Close();

                var item = new XnaImageItem(bm);
                item.MediaId = mediaId;
                this.library.Add(item);
            }
            else
            {
                // Fallback when the call returned nothing, including after all retries failed, so
                // the id still appears in the library.
                var img = new BitmapImage();
                img.UriSource = new Uri("Icons/album_156x156.png", UriKind.Relative);
                var item = new XnaImageItem(img);
                item.MediaId = mediaId;
                this.library.Add(item);
            }

            Performance.MarkAndRemoveTiming(ts, "GetPictureFromMediaSharing");
        }

        private void RemovePicturesDispatcher(IList<MediaItemBase> removeItems)
        {
            Deployment.Current.Dispatcher.BeginInvoke(new RemovePicturesDelegate(RemovePictures), new object[] { removeItems });
        }

        /// <summary>
        /// Runs on the UI thread and clears the passed list once done; the caller must not reuse
        /// it.
        /// </summary>
        private void RemovePictures(IList<MediaItemBase> removeItems)
        {
            // Walks backwards so removal stays correct when removeItems is the library itself, as
            // worker_DoRefreshLibrary passes it: each Remove takes the last item and the indexes
            // below it do not shift.
            for (int i = removeItems.Count - 1; i >= 0; i--)
            {
                library.Remove(removeItems[i]);
            }

            removeItems.Clear();
        }

        /// <summary>
        /// Gives each picture in the library the media sharing id whose name and last-modified file
        /// time both match. It fetches all ids, then names and times for those ids in one call, and
        /// pairs the three parsed lists by index. It returns false only on cancellation.
        /// </summary>
        private bool worker_DoMatchMediaId(object sender)
        {
            int ts = Environment.TickCount;
            BackgroundWorker worker = sender as BackgroundWorker;

            string ids = null;

            // An empty library skips all media sharing calls and counts as success.
            if (this.library.Count > 0)
            {
                this.callMediaShareInterface(MediaShareInterfaceID.GetZPhotoIds, 0, 0, null, out ids, out this.dummyString);

                var mediaIds = new List<uint>(DlnaApplication.Utils.MediaComConverters.StringToArrayUInt32(ids));

                string names;
                string lastModifieds;
                // Sends the raw id string back with its count; names and lastModifieds come back
                // in the same order as the ids.
                callMediaShareInterface(MediaShareInterfaceID.GetZPhotos, 0, mediaIds.Count, ids, out names, out lastModifieds);

                var mediaNames = new List<string>(DlnaApplication.Utils.MediaComConverters.CleanNames(names, false));
                var mediaModified = new List<long>(DlnaApplication.Utils.MediaComConverters.StringToArrayLong(lastModifieds));
                if (worker.CancellationPending)
                {
                    return false;
                }

                ts = Environment.TickCount;
                // Every library item must be an XnaImageItem for this cast to succeed.
                foreach (XnaImageItem item in this.library)
                {
                    int mediaIdCount = mediaIds.Count;
                    for (int i = 0; i < mediaIdCount; i++)
                    {
                        if (worker.CancellationPending)
                        {
                            return false;
                        }

                        // Both name and date must match; a same-named picture with a different
                        // file time is left without an id.
                        if (item.picture.Name.Equals(mediaNames[i]))
                        {
                            if (item.picture.Date.ToFileTime() == mediaModified[i])
                            {
                                item.MediaId = mediaIds[i];
                                // Removing the matched index from all three lists keeps them
                                // aligned and stops an id from being given twice. Example: ids
                                // [5,7], names [a.jpg,b.jpg]; matching b.jpg sets id 7 and leaves
                                // [5] and [a.jpg]. The break right after makes the stale
                                // mediaIdCount harmless.
                                mediaNames.RemoveAt(i);
                                mediaModified.RemoveAt(i);
                                mediaIds.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Gives each album in the library the id of the sub-album of mediaId whose name matches. A
        /// match is either the same name or one of the localized names set in loadAlbums paired
        /// with its GUID constant. It returns false only on cancellation.
        /// </summary>
        private bool worker_DoMatchAlbumId(object sender, uint mediaId)
        {
            int ts = Environment.TickCount;
            BackgroundWorker worker = sender as BackgroundWorker;

            string ids = null;
            if (this.library.Count > 0)
            {
                this.callMediaShareInterface(MediaShareInterfaceID.GetZPhotoAlbumIds, mediaId, 0, null, out ids, out this.dummyString);
                List<uint> mediaIds = null;
                List<string> names = null;

                // A null id string leaves both lists null, so matching is skipped and the method
                // still returns true.
                if (ids != null)
                {
                    mediaIds = new List<uint>(DlnaApplication.Utils.MediaComConverters.StringToArrayUInt32(ids));

                    string sNames;
                    this.callMediaShareInterface(MediaShareInterfaceID.GetZPhotoAlbums, 0, mediaIds.Count, ids, out sNames, out this.dummyString);

                    if (sNames != null)
                    {
                        // Album names are cleaned with the true flag here, while picture and song
                        // names use false.
                        names = new List<string>(DlnaApplication.Utils.MediaComConverters.CleanNames(sNames, true));
                    }
                }

                if (worker.CancellationPending)
                {
                    return false;
                }

                ts = Environment.TickCount;
                if (mediaIds != null && names != null)
                {
                    foreach (XnaAlbumItem item in this.library)
                    {
                        for (int i = 0; i < mediaIds.Count; i++)
                        {
                            if (worker.CancellationPending)
                            {
                                return false;
                            }

                            // Checks the plain name first, then the three renamed albums: Camera
                            // Roll, Saved Pictures and the WP7 sample album each match by their
                            // GUID constant instead of their shown name.
                            if (item.AlbumName.Equals(names[i])
                                || (item.AlbumName.Equals(DlnaApplication.L10n.AppResources.NwwpDLNAPicturesAlbumNameTextBlockText) && names[i].Equals(DlnaApplication.Utils.Constants.CameraRollGuid))
                                || (item.AlbumName.Equals(DlnaApplication.L10n.AppResources.NwwpDLNAPicturesSavedPicturesAlbumNameTextBlockText) && names[i].Equals(DlnaApplication.Utils.Constants.SavedPicturesGuid))
                                || (item.AlbumName.Equals(DlnaApplication.L10n.AppResources.NwwpDLNAPictures7AlbumNameTextBlockText) && names[i].Equals(DlnaApplication.Utils.Constants.SamplePicturesGuid)))
                            {
                                item.MediaId = mediaIds[i];
                                // Removing the matched entry from both lists keeps them
                                // index-aligned and gives each id to at most one album.
                                names.RemoveAt(i);
                                mediaIds.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Syncs at once if the source library reports its media ready. Otherwise it subscribes to
        /// the source's OnLoadState and defers the copy until the source's id match finishes. The
        /// argument's data must be an XnaImageLibrary; any other value does nothing.
        /// </summary>
        private void worker_RegisterSyncPicture(DoWorkEventArgs e)
        {
            // Kept in a field because the deferred path reaches worker_DoSyncPictures from the
            // event handler, which has no access to e.
            bwArg = (XnaBwWorkArg)e.Argument;
            XnaImageLibrary sourceLibrary = bwArg.data as XnaImageLibrary;
            if (sourceLibrary != null)
            {
                if (sourceLibrary.isMediaReadyToUse)
                {
                    worker_DoSyncPictures();
                }
                else
                {
                    sourceLibrary.OnLoadState += sourceLibrary_OnLoadState;
                }
            }
        }

        /// <summary>
        /// Expects the event args to be RunWorkerCompletedEventArgs whose result is an
        /// XnaBwWorkArg, as raised by onLoadState in this class.
        /// </summary>
        private void sourceLibrary_OnLoadState(object sender, EventArgs e)
        {
            RunWorkerCompletedEventArgs ee = e as RunWorkerCompletedEventArgs;
            // Cancelled loads are ignored and the handler stays attached for the next completion.
            if (!ee.Cancelled)
            {
                XnaBwWorkArg arg = ee.Result as XnaBwWorkArg;

                // the reason to sync pictures is to match ids between two libraries
                if (arg.type == XnaBwWorkType.matchPictureId)
                {
                    XnaImageLibrary sourceLibrary = bwArg.data as XnaImageLibrary;
                    // Unsubscribes before syncing so the copy runs only once per registration.
                    sourceLibrary.OnLoadState -= sourceLibrary_OnLoadState;
                    worker_DoSyncPictures();
                }
            }
        }

        /// <summary>
        /// Copies the XNA Picture from source items into target items that share the same MediaId,
        /// taking the first source match. Null source pictures keep the target's current picture.
        /// It then clears bwArg. Cost grows with target count times source count.
        /// </summary>
        private void worker_DoSyncPictures()
        {
            int ts = Environment.TickCount;
            XnaImageLibrary sourceLibrary = bwArg.data as XnaImageLibrary;
            
            if (library != null)
            {
                for (int i = 0; i < library.Count; i++)
                {
                    // Every item of this library must be an XnaImageItem.
                    var itemTarget = (XnaImageItem)library[i];
                    for (int j = 0; j < sourceLibrary.Count; j++)
                    {
                        // Items with the same id pair up; both libraries need their ids matched
                        // first for this to find anything.
                        if (itemTarget.MediaId == sourceLibrary[j].MediaId)
                        {
                            Picture pic = ((XnaImageItem)sourceLibrary[j]).picture;
                            if (pic != null)
                            {
                                itemTarget.picture = pic;
                            }

                            break;
                        }
                    }
                }
            }

            bwArg = null;
        }

        /// <summary>
        /// Brings the favorites library in line with the current favorite ids. Items whose id is no
        /// longer a favorite are removed, and ids not yet in the library are loaded, with both
        /// steps posted to the UI thread.
        /// </summary>
        private void worker_DoRefreshLibrary(XnaBwWorkArg arg)
        {
            string ids = string.Empty;
            callMediaShareInterface(MediaShareInterfaceID.GetZPhotoFavoriteIds, 0, 0, null, out ids, out this.dummyString);
            if (ids != null && ids.Length > 0)
            {
                List<uint> mediaIds = new List<uint>(DlnaApplication.Utils.MediaComConverters.StringToArrayUInt32(ids));

                List<MediaItemBase> removeItems = new List<MediaItemBase>();
                bool idExist = false;
                for (int i = 0; i < library.Count; i++)
                {
                    idExist = false;
                    for (int j = 0; j < mediaIds.Count; j++)
                    {
                        if (library[i].MediaId == mediaIds[j])
                        {
                            // Removing a found id leaves only the new favorites in mediaIds after
                            // the scan. Example: library ids {1,2}, favorites 2,3: item 1 is
                            // removed, 2 stays and 3 is loaded.
                            mediaIds.RemoveAt(j);
                            idExist = true;
                            break;
                        }
                    }

                    if (!idExist)
                    {
                        // Every library item is cast to XnaImageItem here.
                        removeItems.Add((XnaImageItem)library[i]);
                    }
                }

                if (removeItems.Count > 0)
                {
                    // Removal is posted rather than done here; the list is cleared on the UI
                    // thread after use.
                    this.RemovePicturesDispatcher(removeItems);
                }

                foreach (uint mediaId in mediaIds)
                {
                    this.GetPictureFromMediaSharingDispatcher(mediaId);
                }
            }
            else
            {
                if (library.Count > 0)
                {
                    // With no favorites left, the library itself is passed and emptied on the UI
                    // thread, back to front.
                    this.RemovePicturesDispatcher(library);
                }
            }
        }

        /// <summary>
        /// Adds every song that is not protected, reading the device song collection when no data
        /// is given. It has no cancellation check and always returns true.
        /// </summary>
        private bool worker_DoLoadSongs(XnaBwWorkArg arg)
        {
            var retVal = true;
            switch (arg.type)
            {
                case XnaBwWorkType.loadSongs:
                    if (arg.data == null)
                    {
                        MediaLibrary lib = new MediaLibrary();
                        arg.data = lib.Songs;
                    }

                    SongCollection collection = arg.data as SongCollection;
                    for (int i = 0; i < collection.Count; i++)
                    {
                        if (!collection[i].IsProtected)
                        {
                            library.Add(new XnaMusicItem(collection[i]));
                        }
                    }

                    break;
                default:
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Gives song items media sharing ids. Equal counts are paired by position; otherwise each
        /// id's title and duration are fetched one at a time and compared. It returns false only on
        /// cancellation.
        /// </summary>
        private bool worker_DoMatchSongMediaId(object sender)
        {
            int ts = Environment.TickCount;
            BackgroundWorker worker = sender as BackgroundWorker;

            string ids = null;

            if (this.library.Count > 0)
            {
                callMediaShareInterface(MediaShareInterfaceID.GetZMusicSongIds, 0, 0, null, out ids, out this.dummyString);

                // No ids from media sharing leaves all songs unmatched and counts as success.
                if (ids == null)
                {
                    return true;
                }

                List<uint> mediaIds = new List<uint>(DlnaApplication.Utils.MediaComConverters.StringToArrayUInt32(ids));

                string names;
                string durations;
                int mediaIdIndex = 0;
                // Equal counts are paired by position with no title check, so this relies on both
                // lists being in the same order.
                if (library.Count == mediaIds.Count)
                {
                    foreach (var item in library)
                    {
                        if (worker.CancellationPending)
                        {
                            return false;
                        }

                        var mItem = (XnaMusicItem)item;
                        mItem.MediaId = mediaIds[mediaIdIndex];
                        mediaIdIndex++;
                    }
                }
                else
                {
                    // this matching don't work in sense that we don't get a 1:1 relation between mediaIds and
                    // media titles. The reason is that the media sharing interface don't implement a get individual media title method.
                    for (int i = 0; i < library.Count && mediaIdIndex < mediaIds.Count; i++, mediaIdIndex++)
                    {
                        // Fetches the title and duration of one id per call; the item must be an
                        // XnaMusicItem for the comparison below.
                        callMediaShareInterface(MediaShareInterfaceID.GetZMusicSongs, 0, 1, DlnaApplication.Utils.MediaComConverters.UInt32ArrayToString(new uint[] { mediaIds[mediaIdIndex] }), out names, out durations);
                        var cleanNames = DlnaApplication.Utils.MediaComConverters.CleanNames(names, false);
                        var cleanDurations = DlnaApplication.Utils.MediaComConverters.StringToArrayUInt32(durations);
                        if (worker.CancellationPending)
                        {
                            return false;
                        }

                        // Both title and length must match the single returned entry to assign the
                        // id.
                        if ((library[i] as XnaMusicItem).Title == cleanNames[0] && (library[i] as XnaMusicItem).Length == cleanDurations[0])
                        {
                            library[i].MediaId = mediaIds[mediaIdIndex];
                        }
                        else
                        {
                            // Undoes the loop's increment, so the same id is tried against the
                            // next library item. Example: items [A,B] and first id belonging to B:
                            // A fails, then B is compared with that same id and matches.
                            mediaIdIndex--;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Makes one media sharing call chosen by InterfaceID while holding workerMutex. It retries
        /// up to three times on COMException and returns the string results in oString1 and
        /// oString2. Both outputs stay null when every try fails or the call returns null.
        /// </summary>
        private void callMediaShareInterface(MediaShareInterfaceID InterfaceID, uint mediaId, int count, string iString1, out string oString1, out string oString2)
        {
            int maxTries = 0;
            bool completed = false;
            this.workerMutex.WaitOne();
            // Outputs are reset before trying, so callers can test for null after any outcome.
            oString1 = null;
            oString2 = null;
            // Three failing tries each sleep a second, so a call can take about three seconds
            // before returning nulls.
            while (!completed && maxTries < 3)
            {
                try
                {
                    // Set first so a call that returns without throwing ends the loop; the catch
                    // turns it back to false.
                    completed = true;
                    string sMediaIds;
                    string names;
                    string lastModifieds;
                    switch (InterfaceID)
                    {
                        case MediaShareInterfaceID.GetZPhotoFavoriteIds:
                            MediaSharing.MediaComBridge.mediaShareInterface.GetZPhotoFavoriteIds(out sMediaIds);
                            if (sMediaIds != null)
                            {
                                oString1 = new string(sMediaIds.ToCharArray());
                            }

                            break;
                        case MediaShareInterfaceID.GetImage:
                            MediaSharing.MediaComBridge.mediaShareInterface.GetImage(mediaId, MediaSharing.ArtSize.Normal, out sMediaIds);
                            if (sMediaIds != null)
                            {
                                oString1 = new string(sMediaIds.ToCharArray());
                            }

                            break;
                        case MediaShareInterfaceID.GetZPhotoIds:
                            MediaSharing.MediaComBridge.mediaShareInterface.GetZPhotoIds(0, out sMediaIds);
                            if (sMediaIds != null)
                            {
                                oString1 = new string(sMediaIds.ToCharArray());
                            }

                            break;
                        case MediaShareInterfaceID.GetZPhotos:
                            MediaSharing.MediaComBridge.mediaShareInterface.GetZPhotos(iString1, count, out names, out lastModifieds);
                            if (names != null && lastModifieds != null)
                            {
                                oString1 = new string(names.ToCharArray());
                                oString2 = new string(lastModifieds.ToCharArray());
                            }

                            break;
                        case MediaShareInterfaceID.GetZPhotoAlbumIds:
                            MediaSharing.MediaComBridge.mediaShareInterface.GetZPhotoAlbumIds(mediaId, out sMediaIds);
                            if (sMediaIds != null)
                            {
                                oString1 = new string(sMediaIds.ToCharArray());
                            }

                            break;
                        case MediaShareInterfaceID.GetZPhotoAlbums:
                            MediaSharing.MediaComBridge.mediaShareInterface.GetZPhotoAlbums(iString1, count, out sMediaIds);
                            if (sMediaIds != null)
                            {
                                oString1 = new string(sMediaIds.ToCharArray());
                            }

                            break;
                        case MediaShareInterfaceID.GetZMusicSongIds:
                            MediaSharing.MediaComBridge.mediaShareInterface.GetZMusicSongIds(0, out sMediaIds);
                            if (sMediaIds != null)
                            {
                                oString1 = new string(sMediaIds.ToCharArray());
                            }

                            break;
                        case MediaShareInterfaceID.GetZMusicSongs:
                            string ignored1;
                            string ignored2;
                            // This case writes its outputs directly, keeping the first and fourth
                            // strings and dropping the middle two.
                            MediaSharing.MediaComBridge.mediaShareInterface.GetZMusicSongs(iString1, count, out oString1, out ignored1, out ignored2, out oString2);

                            break;
                        default:
                            break;
                    }
                }
                catch (COMException)
                {
                    completed = false;
                    // The mutex is released during the one-second wait so other threads, such as
                    // the UI thread loading images, can make their calls in between.
                    this.workerMutex.ReleaseMutex();
                    System.Threading.Thread.Sleep(1000);
                    this.workerMutex.WaitOne();
                    maxTries++;
                }
            }

            // Reached after success or the third failure; each WaitOne above is matched by exactly
            // one release.
            this.workerMutex.ReleaseMutex();
        }
    }
}
