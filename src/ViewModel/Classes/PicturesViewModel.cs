/*
 * Backs a pictures page that shows three categories: albums, favorites and all pictures grouped by
 * date. ViewLoaded builds the libraries once and wires their OnLoadState completion handlers. It
 * then starts a thread that loads all pictures, seeds favorites from them and loads the visible
 * album pictures. The handlers post count and list change notifications to the dispatcher, and
 * they refresh the sharing border through GetDMRState. PlayContent sends a tapped item either to
 * the album page through playingAlbumLibrary or to the renderer through playingLibrary, which
 * CreateForCategory fills. CleanReferences detaches the handlers and stops library work, and
 * Dispose releases the libraries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DlnaApplication.Model;
using System.Threading;
using DlnaApplication.Utils;
using System.Collections.Specialized;
using System.Windows.Navigation;
using System.Windows;
using System.Collections;
using System.Windows.Controls;
using MediaSharing;
using System.Linq;
using System.Windows.Threading;

namespace DlnaApplication.ViewModel.Classes
{
    public class PicturesViewModel : PicturesListsViewModel, IDisposable
    {
        /// <summary>
        /// Shared application data fetched in ViewOnNavigatedTo; null until the first navigation
        /// that is not a quick-share return, so PlayContent and CreateForCategory depend on that
        /// navigation having run.
        /// </summary>
        protected XnaMediaLibrary playingLibrary;
        protected XnaAlbumLibrary playingAlbumLibrary;
        protected XnaFavorateLibrary favoriteImageLibrary;
        protected XnaSplittedLibrary favoriteSplittedLibrary;
        /// <summary>
        /// Holds a deferred LINQ query, so each enumeration regroups the current contents of
        /// allImageLibrary.
        /// </summary>
        protected IEnumerable groupedImageLibrary;
        protected XnaAlbumLibrary albumLibrary2;
        protected XnaSplittedLibrary albumSplittedLibrary;
        protected XnaImageLibrary allImageLibrary;
        /// <summary>
        /// Non-null once ViewLoaded has built the libraries; it is the only guard that stops a
        /// second ViewLoaded from building and loading them again.
        /// </summary>
        protected Thread heavyWorkThread;
        public int AllCount
        {
            get
            {
                if(allImageLibrary == null)
                {
                    return 0;
                }
                return allImageLibrary.Count;
            }
        }

        /// <summary>
        /// Reports 1, not 0, while album loading is pending or before ViewLoaded creates
        /// albumLibrary2; the real count shows only after albumLibrary2_OnLoadState clears
        /// albumWait.
        /// </summary>
        public int AlbumCount
        {
            get
            {
                if (albumWait == true)
                {
                    return 1;
                }
                if(albumLibrary2 == null)
                {
                    return 1;
                }
                return albumLibrary2.Count;
            }
        }

        public int FavoriteCount
        {
            get
            {
                if(favoriteImageLibrary == null)
                {
                    return 0;
                }
                return favoriteImageLibrary.Count;
            }
        }

        public XnaSplittedLibrary AlbumListbox
        {
            get
            {
                return albumSplittedLibrary;
            }

            // The assigned value is discarded because the getter always returns
            // albumSplittedLibrary, so assigning only raises the change notification, posted
            // through the dispatcher when called off the UI thread.
            set
            {
                if(HasPropertyChanged())
                {
                    if (IsDispatcherThread())
                    {
                        SendPropertyChangedEvent("AlbumListbox");
                    }
                    else
                    {
                        // BeginInvoke queues the notification and returns at once, so bindings
                        // refresh later on the UI thread.
                        Deployment.Current.Dispatcher.BeginInvoke(
                            delegate()
                            {
                                SendPropertyChangedEvent("AlbumListbox");
                            }
                        );
                    }
                }
            }
        }

        public XnaSplittedLibrary FavListbox
        {
            get
            {
                return favoriteSplittedLibrary;
            }

            // Like AlbumListbox, assignment only notifies; the getter returns
            // favoriteSplittedLibrary.
            set
            {
                if (HasPropertyChanged())
                {
                    if (IsDispatcherThread())
                    {
                        SendPropertyChangedEvent("FavListbox");
                    }
                    else
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(
                            delegate()
                            {
                                SendPropertyChangedEvent("FavListbox");
                            }
                        );
                    }
                }
            }
        }

        public IEnumerable AllListbox
        {
            get
            {
                return groupedImageLibrary;
            }

            // Like AlbumListbox, assignment only notifies; the getter returns groupedImageLibrary.
            set
            {
                if (HasPropertyChanged())
                {
                    if (IsDispatcherThread())
                    {
                        SendPropertyChangedEvent("AllListbox");
                    }
                    else
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(
                            delegate()
                            {
                                SendPropertyChangedEvent("AllListbox");
                            }
                        );
                    }
                }
            }
        }

        public PicturesViewModel(Page parentPage)
            : base(parentPage)
        {
            Performance.MarkTiming("PicturesViewModel::PicturesViewModel");
        }

        /// <summary>
        /// Clearing the split libraries is what releases the bound lists, as the comments note; the
        /// source libraries are then stopped and their handlers removed so no completion reaches
        /// this instance after cleanup.
        /// </summary>
        public override void CleanReferences()
        {
            // AlbumList.DataContext = null doesn't unbind AlbumListbox unless this -MUST- to do!
            if (albumSplittedLibrary != null)
            {
                albumSplittedLibrary.Clear();
            }

            // FavList.DataContext = null doesn't unbind FavListbox unless this -MUST- to do!
            if (favoriteSplittedLibrary != null)
            {
                favoriteSplittedLibrary.Clear();
            }

            if (albumLibrary2 != null)
            {
                // Clear runs before DeInitializeLibraryCollection, so the split album view built
                // on this library is already empty when loading stops.
                albumLibrary2.Clear();
                albumLibrary2.DeInitializeLibraryCollection();
                albumLibrary2.OnLoadState -= new EventHandler(albumLibrary2_OnLoadState);
            }

            // Stop all background worker because Appplication.Current.Exit() won't let any app's codes to run upon exit

            if (allImageLibrary != null)
            {
                allImageLibrary.DeInitializeLibraryCollection();
                allImageLibrary.OnLoadState -= new EventHandler(allImageLibrary_OnLoadState);
            }

            if(favoriteImageLibrary != null)
            {
                favoriteImageLibrary.DeInitializeLibraryCollection();
                favoriteImageLibrary.OnLoadState -= new EventHandler(favoriteImageLibrary_OnLoadState);
                favoriteImageLibrary.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(favoriteImageLibrary_CollectionChanged);
            }


            base.CleanReferences();
        }

        /// <summary>
        /// None takes the value 3; ActiveMediaLibrary and MediaLibrary return null for both Albums
        /// and None.
        /// </summary>
        public enum Category
        {
            Favorites = 0,
            Albums = 1,
            All = 2,
            None
        }

        private Pictures PicturesPage
        {
            get
            {
                return (Pictures)ParentPage;
            }
        }

        /// <summary>
        /// Starts true and is cleared only on the UI thread after albums finish loading, and only
        /// if a property listener is attached at that moment.
        /// </summary>
        protected bool albumWait = true;

        public override void ViewOnNavigatedTo(IDictionary<string, string> args, NavigationEventArgs e)
        {
            Performance.MarkTiming("PicturesViewModel::ViewOnNavigatedTo Begin");
            // Evaluated before the base call. When returning by Back to this page while a quick
            // share is active on a connected renderer, the playing libraries and sharing target
            // resource are left as they are so the share is not reset.
            bool QSWhileNavigatingInside = QSInitiated && mydmr.ConnectionState == DMRConnection.StateType.connected && e.NavigationMode == NavigationMode.Back && quickShareItem != null;
            base.ViewOnNavigatedTo(args, e);

            if (!QSWhileNavigatingInside)
            {
                // The casts throw if the stored application data is not of these types.
                playingLibrary = (XnaMediaLibrary)AppUtils.GetAppMedia2Data();
                playingAlbumLibrary = (XnaAlbumLibrary)AppUtils.GetAppMedia2Album();
                playingLibrary.Clear();
                playingAlbumLibrary.Clear();

                // Removing the sharing target resource means a later share starts without a
                // previous target.
                if (Application.Current.Resources.Contains(AppUtils.SharingTargetProperty))
                {
                    Application.Current.Resources.Remove(AppUtils.SharingTargetProperty);
                }
            }            

            Performance.MarkTiming("PicturesViewModel::ViewOnNavigatedTo End");
        }

        /// <summary>
        /// Only asks each loaded library to stop its background work; handlers and contents stay in
        /// place, unlike CleanReferences.
        /// </summary>
        public void StopAllWorks()
        {
            if (albumLibrary2 != null)
            {
                albumLibrary2.stopBackgroundWorks();
            }

            if (allImageLibrary != null)
            {
                allImageLibrary.stopBackgroundWorks();
            }

            if (favoriteImageLibrary != null)
            {
                favoriteImageLibrary.stopBackgroundWorks();
            }
        }

        /// <summary>
        /// Runs GetDMRState first so the sharing border is restored before any library has
        /// reloaded.
        /// </summary>
        public override void ViewLoaded()
        {
            Performance.MarkTiming("PicturesViewModel::ViewLoaded Begin");
            GetDMRState();

            if (heavyWorkThread == null)
            {
                albumLibrary2 = new XnaAlbumLibrary();

                albumSplittedLibrary = new XnaSplittedLibrary();
                albumSplittedLibrary.InitializeLibrary(albumLibrary2, 2);
                albumLibrary2.OnLoadState += new EventHandler(albumLibrary2_OnLoadState);
                // The album collection starts initializing here on the calling thread, while all
                // pictures and favorites start only on heavyWorkThread.
                albumLibrary2.InitializeLibraryCollection();
                // Assigning only raises the AlbumListbox notification; the getter already returns
                // the new field.
                AlbumListbox = albumSplittedLibrary;

                allImageLibrary = new XnaImageLibrary(MediaLibraryBase.LibType.AllPictures);
                allImageLibrary.OnLoadState += new EventHandler(allImageLibrary_OnLoadState);

                favoriteImageLibrary = new XnaFavorateLibrary();
                favoriteImageLibrary.OnLoadState += new EventHandler(favoriteImageLibrary_OnLoadState);
                favoriteImageLibrary.CollectionChanged += new NotifyCollectionChangedEventHandler(favoriteImageLibrary_CollectionChanged);

                favoriteSplittedLibrary = new XnaSplittedLibrary();
                favoriteSplittedLibrary.InitializeLibrary(favoriteImageLibrary,4);                            
                // Favorites are wired to the split view now but stay empty until
                // InitializeLibrariesEvent loads them.
                FavListbox = favoriteSplittedLibrary;

                heavyWorkThread = new Thread(InitializeLibrariesEvent);
                heavyWorkThread.Start();
            }

            Performance.MarkTiming("PicturesViewModel::ViewLoaded End");
        }

        /// <summary>
        /// Any change to the favorites collection refreshes FavoriteCount, from whichever thread
        /// raised the event.
        /// </summary>
        protected virtual void favoriteImageLibrary_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (HasPropertyChanged())
            {
                if (IsDispatcherThread())
                {
                    SendPropertyChangedEvent("FavoriteCount");
                }
                else
                {
                    Deployment.Current.Dispatcher.BeginInvoke(
                        delegate()
                        {
                            SendPropertyChangedEvent("FavoriteCount");
                        }
                    );
                }
            }
        }

        public override void ViewOnNavigatedFrom(NavigationEventArgs e)
        {
            DeHighlightCurrentSharedItem();
            base.ViewOnNavigatedFrom(e);
        }

        /// <summary>
        /// Albums open the album page with the tapped album as the only entry. Other categories
        /// copy that category into playingLibrary and share the item.
        /// </summary>
        internal void PlayContent(MediaItemBase mediaItem, Category category)
        {
            // Remove the checkmark indicator from currently playing
            DeHighlightCurrentSharedItem();

            if (category == Category.Albums)
            {
                // Clear playing library
                playingAlbumLibrary.Clear();

                playingAlbumLibrary.Add(mediaItem);

                ParentPage.NavigationService.Navigate(AppUtils.AlbumPicturesUri);
            }
            else
            {
                CreateForCategory(playingLibrary, category);

                // If the renderer is already sharing this exact media id, the now playing view
                // opens instead of sharing it again.
                if (mydmr.SharingStatus.LastSuccessfullyShared != null && mydmr.SharingStatus.Sharing && mydmr.SharingStatus.LastSuccessfullyShared.MediaId == mediaItem.MediaId)
                {
                    LaunchNowPlaying();
                }
                else
                {
                    // Records the start item and publishes playingLibrary as the last now-playing
                    // library before the transition.
                    playingLibrary.CurrentMedia = mediaItem.MediaId;
                    mydmr.SharingStatus.LastNowPlayingLibrary = playingLibrary;

                    TransitionToPlaylistOrShowNotConnected2(playingLibrary.GetType(), false);
                }
            }
        }

        /// <summary>
        /// Empties lib first; for Albums or None it stays empty and its LibraryType is left
        /// unchanged. For All or Favorites it takes every item of the source library in that
        /// library's order.
        /// </summary>
        public void CreateForCategory(XnaMediaLibrary lib, PicturesViewModel.Category category)
        {
            if (lib != null)
            {
                lib.Clear();

                if (category == Category.All)
                {
                    lib.LibraryType = MediaLibraryBase.LibType.AllPictures;

                    foreach (XnaImageItem xnaImageItem in allImageLibrary)
                    {
                        lib.Add(xnaImageItem);
                    }
                }
                else if (category == Category.Favorites)
                {

                    lib.LibraryType = MediaLibraryBase.LibType.FavoritePictures;

                    foreach (XnaImageItem xnaImageItem in favoriteImageLibrary)
                    {
                        lib.Add(xnaImageItem);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the page shows Albums or None, so callers must handle a missing
        /// library.
        /// </summary>
        protected override MediaLibraryBase ActiveMediaLibrary()
        {
            if (((Pictures)ParentPage).CurrentCategory() == Category.All)
            {
                return allImageLibrary;
            }
            else if (((Pictures)ParentPage).CurrentCategory() == Category.Favorites)
            {
                return favoriteImageLibrary;
            }
            return null;
        }

        protected override MediaLibraryBase MediaLibrary(MediaLibraryBase.LibType type)
        {
            if (type == MediaLibraryBase.LibType.AllPictures)
            {
                return allImageLibrary;
            }
            else if (type == MediaLibraryBase.LibType.FavoritePictures)
            {
                return favoriteImageLibrary;
            }

            return null;
        }

        /// <summary>
        /// Albums and None both map to AlbumPictures here.
        /// </summary>
        protected override MediaLibraryBase.LibType ActiveMediaLibraryType()
        {
            if (((Pictures)ParentPage).CurrentCategory() == Category.All)
            {
                return MediaLibraryBase.LibType.AllPictures;
            }
            else if (((Pictures)ParentPage).CurrentCategory() == Category.Favorites)
            {
                return MediaLibraryBase.LibType.FavoritePictures;
            }

            return MediaLibraryBase.LibType.AlbumPictures;
        }

        /// <summary>
        /// Shows the border on the last shared item only when the renderer is connected, sharing
        /// and has a last shared item; in every other case any matched item's border is hidden.
        /// </summary>
        protected void GetDMRState()
        {
            /*
             * Restore the sharing indicator
             */
            MediaItemBase lastSharedItem = GetLastSharedItem(mydmr.SharingStatus.LastSuccessfullyShared);
            if (mydmr.ConnectionState == DMRConnection.StateType.connected &&
                mydmr.SharingStatus.Sharing &&
                mydmr.SharingStatus.LastSuccessfullyShared != null)
            {
                if (lastSharedItem != null)
                {
                    lastSharedItem.IsBorderVisible = true;
                }
            }
            else
            {
                if (lastSharedItem != null)
                {
                    lastSharedItem.IsBorderVisible = false;
                }
            }
        }

        // Handle event OnLoadState (works as OnCompleted to XnaImageBackgroundWorker)
        protected void albumLibrary2_OnLoadState(object sender, EventArgs e)
        {
            // The event args are assumed to be worker completion args carrying an XnaBwWorkArg
            // result; cancelled runs change nothing.
            RunWorkerCompletedEventArgs bwEvent = e as RunWorkerCompletedEventArgs;
            if (!bwEvent.Cancelled)
            {
                XnaBwWorkArg bwResult = bwEvent.Result as XnaBwWorkArg;
                if (bwResult.type == XnaBackgroundWorker.XnaBwWorkType.loadAlbums)
                {
                    // albumWait is cleared on the UI thread, so the AlbumCount getter, read there
                    // by bindings, sees the change together with the notification.
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        if (HasPropertyChanged())
                        {
                            albumWait = false;
                            SendPropertyChangedEvent("AlbumCount");
                        }
                    });
                }
            }
        }

        // Handle event OnLoadState (works as OnCompleted to XnaImageBackgroundWorker)
        protected void allImageLibrary_OnLoadState(object sender, EventArgs e)
        {
            RunWorkerCompletedEventArgs bwEvent = e as RunWorkerCompletedEventArgs;
            if (!bwEvent.Cancelled)
            {
                XnaBwWorkArg bwResult = bwEvent.Result as XnaBwWorkArg;
                if (bwResult.type == XnaBackgroundWorker.XnaBwWorkType.loadPictures)
                {
                    // Groups pictures by dateTitle and orders the groups by that key string. For
                    // example, items titled B, A, B give group A with one item, then group B with
                    // two. Each group is wrapped in PublicGrouping.
                    groupedImageLibrary =
                            from img in allImageLibrary.Cast<XnaImageItem>()
                            group img by img.dateTitle into c
                            orderby c.Key
                            select new PublicGrouping<string, XnaImageItem>(c);

                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        // Assigning raises the AllListbox notification even when AllCount is not
                        // raised.
                        AllListbox = groupedImageLibrary;
                        if (HasPropertyChanged())
                        {
                            SendPropertyChangedEvent("AllCount");
                        }
                    });
                }
                else if (bwResult.type == XnaBackgroundWorker.XnaBwWorkType.matchPictureId)
                {
                    // When picture ids have been matched, the sharing border can be restored on
                    // the item now found in the library.
                    GetDMRState();
                }
            }
        }

        // Handle event OnLoadState (works as OnCompleted to XnaImageBackgroundWorker)
        protected void favoriteImageLibrary_OnLoadState(object sender, EventArgs e)
        {
            RunWorkerCompletedEventArgs bwEvent = e as RunWorkerCompletedEventArgs;
            if (!bwEvent.Cancelled)
            {
                XnaBwWorkArg bwResult = bwEvent.Result as XnaBwWorkArg;
                if (bwResult.type == XnaBackgroundWorker.XnaBwWorkType.loadFavorites ||
                    bwResult.type == XnaBackgroundWorker.XnaBwWorkType.refreshFavorites)
                {
                    // After favorites load or refresh, the border is reapplied to the last shared
                    // item.
                    GetDMRState();
                }
            }
        }

        // All datasources on XNA library needs stream handle, we need to do that in different thread
        // otherwise UI will lock up until heavy IO stream loading has finished
        protected void InitializeLibrariesEvent()
        {
            // Runs on heavyWorkThread. The favorites load takes allImageLibrary as input, so it
            // must follow the all-pictures initialization; the sleeps delay the start by 0.5 s and
            // then by another 1 s.
            Thread.Sleep(500);

            allImageLibrary.InitializeLibraryCollection();

            Thread.Sleep(1000);

            favoriteImageLibrary.InitializeLibraryCollection(allImageLibrary);

            // Starts loading pictures for the albums beginning at index 0.
            albumLibrary2.LoadVisibleAlbumPictures(0);
        }

        /// <summary>
        /// Static, so it acts on the single shared AlbumSyncEvent for every instance. Reset makes
        /// the album background work wait, and Set lets it continue; both are queued to the
        /// dispatcher, so they take effect after the UI work already queued.
        /// </summary>
        public static void DoLoadPendingAlbumPictures(bool stop = false)
        {
            if (stop)
            {
                Deployment.Current.Dispatcher.BeginInvoke(
                    delegate()
                    {
                        // Reset the notification so to let the new lib to pause the background work
                        AlbumSyncEvent.AlbumEvent.Reset();
                        return;
                    }
                );
            }
            else
            {
                Deployment.Current.Dispatcher.BeginInvoke(
                    delegate()
                    {
                        // Set the notification so to let the background work go on
                        AlbumSyncEvent.AlbumEvent.Set();
                        return;
                    }
                );
            }
        }

        /// <summary>
        /// Refreshes favorites only once the library reports its media ready; otherwise the call
        /// does nothing.
        /// </summary>
        public void validateLibrary()
        {
            if(favoriteImageLibrary.isMediaReadyToUse)
                favoriteImageLibrary.RefreshLibraryCollection();
        }

        /// <summary>
        /// Disposes playingAlbumLibrary, which is shared application data, together with the three
        /// libraries built in ViewLoaded.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                playingAlbumLibrary.Dispose();

                albumLibrary2.Dispose();

                favoriteImageLibrary.Dispose();

                allImageLibrary.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Forwards the start index of the visible albums to the album library.
        /// </summary>
        internal void LoadVisibleAlbumPictures(int p)
        {
            albumLibrary2.LoadVisibleAlbumPictures(p);
        }

        /// <summary>
        /// Exposes a LINQ grouping as a public type for binding. Equality and hash code use only
        /// Key, so two groups with the same date title compare equal whatever their items.
        /// </summary>
        public class PublicGrouping<TKey, TElement> : IGrouping<TKey, TElement>
        {
            private readonly IGrouping<TKey, TElement> _internalGrouping;

            public PublicGrouping(IGrouping<TKey, TElement> internalGrouping)
            {
                _internalGrouping = internalGrouping;
            }

            public override bool Equals(object obj)
            {
                var grouping = obj as PublicGrouping<TKey, TElement>;

                if (grouping != null)
                    return Key.Equals(grouping.Key);

                return false;
            }

            public override int GetHashCode()
            {
                return Key.GetHashCode();
            }

            public TKey Key
            {
                get { return _internalGrouping.Key; }
            }

            public IEnumerator<TElement> GetEnumerator()
            {
                return _internalGrouping.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return _internalGrouping.GetEnumerator();
            }
        }
    }
}
