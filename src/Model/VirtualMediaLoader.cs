using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;

namespace DlnaApplication.Model
{
    /// <summary>
    /// Something that can take over the loading of data in a virtualized list, and help with predictive loading
    /// </summary>
    public class VirtualMediaLoader : IDisposable
    {
        /// <summary>
        /// This is static, so all loaders share one tick count.
        /// </summary>
        protected static int totalTicks = 0;
        private object synchronizationObject = new object(); // for thread mutual exculsion smarts
        private object monitor = new object(); // pulsed by the loading thread when it sees the stop flag
        private Thread asynchronousImageLoaderThread = null; // The thread created to do the image loading and library update
        private bool stopMediaLoading = false; // flag to stop loading
        private bool metaDataLoaded = false; // indicates the metadata has been loaded
        private bool isMediaLoading = false; // we are currently loading media
        private bool stopCreateThumbnails = true; // if true, stop created thumbnails in the library (as opposed to in the media loader)
        private List<MediaShareMediaItem> unloadQueue; // a queue of loaded items that should be unloaded
        private MediaShareMediaLibrary library; // library being loaded
        private LoadMediaSchema schema; // the schema we are loading with - do not change this object's contents
        private uint mediaLoadOffset; // the media offset at which we stared loading. Do not change once media loading begins.
        private ScrollViewer uiScrollViewer; // the scroll viewer which scrolls the list box
        private ListBox uiListBox; // virtual list box
        private Timer scrollDelayTimer; // timer used to delay load update refreshes
        private bool previousStartFailed; // our last loading attempt failed, so try again imemdiately after the loading thread stops

        public bool Stopped { get { return stopMediaLoading; } }
        public object SynchronizationObject { get { return synchronizationObject; } }
        public bool StopCreateThumbails { get { return stopCreateThumbnails; } }

        public delegate void LoadMediaItemAtCallback(int index);

        /// <summary>
        /// Create a virtual media loader
        /// </summary>
        /// <param name="library"></param>
        /// <param name="schema"></param>
        public VirtualMediaLoader(MediaShareMediaLibrary library, LoadMediaSchema schema)
        {
            this.library= library;
            this.schema = schema;
            if (schema.itemReloadOffset > 0)
            {
                // Without a reload offset no queue is created, and UpdateUnloadQueue does nothing.
                unloadQueue = new List<MediaShareMediaItem>((int)schema.unloadQueueSize);
            }
        }

        ~VirtualMediaLoader()
        {
            // The finalizer passes false so the timer is left alone, but Stop still runs.
            Dispose(false);
        }

        public delegate void UnloadMediaItemCallback(MediaShareMediaItem item);

        /// <summary>
        /// A media item has been accessed, so place it in queue of loaded items, and see if any old ones should be freed
        /// </summary>
        public void UpdateUnloadQueue(MediaShareMediaItem mediaItem)
        {
            if (unloadQueue != null)
            {
                // if the queue is full remove and unload the oldest item
                if (unloadQueue.Count >= schema.unloadQueueSize)
                {                   
                    // remove an old item offthe front and unload in the UI thread
                    MediaShareMediaItem unloadMediaItem = unloadQueue[0];
                    unloadQueue.RemoveAt(0);
                    // BeginInvoke returns without waiting, so the loader thread, which holds
                    // synchronizationObject here, never waits on the UI thread, which takes the
                    // same lock in UnloadMediaItem.
                    Deployment.Current.Dispatcher.BeginInvoke(new UnloadMediaItemCallback(UnloadMediaItem), unloadMediaItem);
                }

                // if the item is already in the queue, remove it
                if (unloadQueue.Contains(mediaItem))
                {
                    unloadQueue.Remove(mediaItem);
                }

                // add the new item to the end of the queue
                unloadQueue.Add(mediaItem);
            }
        }

        /// <summary>
        /// Called once a low quality thumbnail has been loaded, so that we can show it in the ListBox
        /// </summary>
        /// <param name="index"></param>
        public void EnableMediaItemAt(int index)
        {
            if (uiListBox != null)
            {
                ListBoxItem listBoxItem = (ListBoxItem)uiListBox.ItemContainerGenerator.ContainerFromIndex(index);
                MediaShareMediaItem thisItem = (MediaShareMediaItem)uiListBox.Items[index];
                if (listBoxItem != null)
                {
                    // Setting Content again makes the container show the item now that its
                    // thumbnail is loaded.
                    listBoxItem.Content = library[index];
                }                    
            }
        }

        public void UnloadMediaItem(MediaShareMediaItem item)
        {
            lock (synchronizationObject)
            {
                int index = library.IndexOf(item);
                if (uiListBox != null)
                {
                    // This relies on the list box items being in the same order as the library.
                    MediaShareMediaItem thisItem = (MediaShareMediaItem)uiListBox.Items[index];
                    thisItem.UnloadThumbnail();
                    ListBoxItem listBoxItem = (ListBoxItem)uiListBox.ItemContainerGenerator.ContainerFromItem(thisItem);
                    if (listBoxItem != null)
                    {
                        // Clearing both properties detaches the container from the unloaded item.
                        listBoxItem.Content = null;
                        listBoxItem.DataContext = null;
                    }
                }
            }
        }

        /// <summary>
        /// Start the media loader
        /// </summary>
        public void Start()
        {
            if (isMediaLoading)
            {                
                // we failed to stop the loading thread so quit here
                if (!Stop())
                {
                    previousStartFailed = true;
                    return;
                }
            }
            previousStartFailed = false;

            lock (SynchronizationObject)
            {                
                stopMediaLoading = false;
                isMediaLoading = true;
                
                // A new thread is created on every start. The previous one has ended, or Stop
                // would have failed above.
                asynchronousImageLoaderThread = new Thread(MediaLoaderThread);
                asynchronousImageLoaderThread.Name = "DLNAAsynchMediaLoader";
                asynchronousImageLoaderThread.Start();                
            }
        }
                
        /// <summary>
        /// Stop the media loader and return true iff we really are stop
        /// </summary>
        public bool Stop(bool stopCreateThumbnails = true)
        {
            bool isStopped = true;
            // If nothing is loading, this returns true at once and stopCreateThumbnails is left
            // unchanged.
            if (isMediaLoading)
            {                
                this.stopCreateThumbnails = stopCreateThumbnails;
                stopMediaLoading = true;

                // wait until the loading thread has stopped
                // if this it doesn't stop we might have to wait a long time for the thread to hit a natural break
                ResetTicks();
                // Join returns false if the thread is still running after the timeout. Start then
                // sets previousStartFailed, and the next timer tick retries.
                isStopped = asynchronousImageLoaderThread.Join((int)schema.timeToWaitForStop);
                ReportTicks("Media loader stopped in");
            }
            return isStopped;
        }

        /// <summary>
        /// Start a timer to check for loading update
        /// </summary>
        public void StartCheckLoadUpdateTimer()
        {
            // re-initialize or start the scroll delay timer
            if (scrollDelayTimer != null)
            {
                // Change restarts the one-second countdown, so each completed manipulation
                // postpones the next check.
                scrollDelayTimer.Change(1000, 1000);                
            }
            else
            {
                scrollDelayTimer = new Timer(new TimerCallback(CheckForLoadUpdate), this, 1000, 1000);                
            }
        }

        /// <summary>
        /// Stop the load update timer
        /// </summary>

        public void StopCheckLoadUpdateTimer()
        {
            if (scrollDelayTimer != null)
            {
                scrollDelayTimer.Dispose();
                scrollDelayTimer = null;
            }
        }

        /// <summary>
        /// Check whether to update the load schema
        /// </summary>
        /// <param name="state"></param>
        public void CheckForLoadUpdate(object state)
        {
            // the list is read on the UI thread, one tick after the other
            if (!Deployment.Current.Dispatcher.CheckAccess())
            {
                // Timer callbacks arrive on a thread-pool thread. The check is re-posted because
                // it reads the ScrollViewer and may call Start.
                Deployment.Current.Dispatcher.BeginInvoke(new TimerCallback(CheckForLoadUpdate), state);
                return;
            }

            // we havn't loaded the list box yet so don't bother
            if (uiScrollViewer == null)
            {
                return;
            }
                        
            // mediaLoadOffset wasn't committed before so we dont want to reload now
            if (schema.itemReloadOffset == 0)
            {
                return;
            }
            
            // determine if the view has scrolled to a point where we need to reload media
            int scrollIndex = (int)(Math.Floor(uiScrollViewer.VerticalOffset / 110.0)) * 4;

            // the current position is out of the range where we should be loading media (for some reason the loader may have failed last time - try again now)
            if (previousStartFailed ||
                scrollIndex > this.mediaLoadOffset + schema.itemReloadOffset || 
                scrollIndex < (int)(this.mediaLoadOffset - schema.itemBackloadOffset))
            {                
                // update the position off the media at which we will start loading
                this.mediaLoadOffset = (uint)scrollIndex;
                // scrollIndex assumes rows 110 pixels tall with 4 items each, so an offset of 550
                // gives index 20. With mediaLoadOffset 20 and itemReloadOffset 40, scrolling past
                // index 60 restarts loading there. Start runs on the UI thread and may block it
                // for up to timeToWaitForStop.
                Start();
            }
        }

        /// <summary>
        /// Register our listBox responder on completed manipulations
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>

        public void ListboxManipulationCompleted(object sender, ManipulationCompletedEventArgs args)
        {
            // This is the first point where we can get our ScrollViewer
            this.uiScrollViewer = (ScrollViewer)args.ManipulationContainer;
            // This is an exact type match, so a class derived from ListBox is not taken as the
            // list box.
            if (sender.GetType() == typeof(ListBox))
            {
                this.uiListBox = (ListBox)sender;
            }
            
            StartCheckLoadUpdateTimer();
        }

        /// <summary>
        /// Do the work in a thread
        /// </summary>
        private void MediaLoaderThread()
        {            
            if (schema.forceGarbageCollect)
            {
                System.GC.Collect();
            }
                        
            // meta data loaded after progressively loaded items, and not with a thumbnail size
            if (!metaDataLoaded)
            {
                if (schema.metaDataLoading == MetaDataLoading.inBackground)
                {
                    library.LoadMediaMetaInformation(library.AlbumMediaId);
                }
                else if (schema.metaDataLoading == MetaDataLoading.asMediaLoads)
                {
                    library.LoadMediaIds();
                    if (library.MediaIds != null)
                    {
                        library.GetAlbumMetaInformation();
                    }
                }

                // no more will be loaded next scroll etc
                metaDataLoaded = true;
            }
            // when thumbails are required then switch to the scrolling latency
            else
            {
                // This only runs on starts after the first, because the first run sets
                // metaDataLoaded. From then on, items are spaced by the scrolling latency.
                schema.thumbnailLoadLatency = schema.thumbnailScrollingLoadLatency;
            }
            
            // If the ids could not be loaded, nothing is loaded and the flags are just reset.
            if (library.MediaIds != null)
            {
                if (stopMediaLoading)
                {
                    // TryEnter is used so the loading thread never blocks here. The pulse only
                    // happens if no other thread holds the monitor.
                    if (Monitor.TryEnter(monitor))
                    {
                        Monitor.Pulse(monitor);
                        Monitor.Exit(monitor);
                    }                    
                }
                else
                {
                    // creating thumbnails                
                    uint[] mediaIds = library.MediaIds;

                    ResetTicks();
                    // mediaLoadOffset is uint and the backload offset is cast to int, so the
                    // subtraction is done in long and can go below zero. With offset 8 and
                    // backload 20 it gives -12, which Math.Max clamps to start 0.
                    int start = (int)Math.Max(0, mediaLoadOffset - (int)schema.itemBackloadOffset);
                    int end = mediaIds.Length;
                    if (schema.maxItemsToLoad > 0)
                    {
                        // For example, with start 0, maxItemsToLoad 40 and 100 ids, end is 40.
                        end = (int)Math.Min(mediaIds.Length, start + schema.maxItemsToLoad);
                    }
                    for (int i = start; i < end; i++)
                    {
                        MediaShareMediaItem item = null;

                        // we will load the items on the UI thread
                        if (schema.metaDataLoading == MetaDataLoading.asMediaLoads)
                        {
                            if (stopMediaLoading)
                            {
                                break;
                            }
                            // In this mode the loop only posts work to the UI thread. The Sleep
                            // below paces those posts.
                            Deployment.Current.Dispatcher.BeginInvoke(new MediaShareMediaLibrary.AddItemFromMediaIdCallback(library.AddItemWithThumbnailFromMediaId), i, true);
                        }
                        // we will load the items here
                        else
                        {
                            if (stopMediaLoading)
                            {
                                ReportTicks("MediaLoaderThread: Total media load time is");
                                if (Monitor.TryEnter(monitor))
                                {
                                    Monitor.Pulse(monitor);
                                    Monitor.Exit(monitor);
                                }                            
                                
                                break;
                            }

                            // the library has not loaded this item yet for some reason                        
                            if (i >= library.Count)
                            {
                                // The item at i has not been created yet, so wait and retry it.
                                // The i-- cancels the loop's increment, and the stop flag is
                                // checked again on each retry.
                                Thread.Sleep((int)schema.mediaItemCreationPollingInterval);
                                // retry this item
                                i--;
                                continue;
                            }

                            // The lock is held while the thumbnail loads, so UnloadMediaItem
                            // cannot clear this item on the UI thread at the same time.
                            lock (this.SynchronizationObject)
                            {
                                // we wont load the thumbnail, we will just load the whole file into a bitmap here
                                item = (MediaShareMediaItem)library[i];
                                UpdateUnloadQueue(item);                            
                                item.LoadThumbnail();

                                // once the thumbnail is loaded notify the listbox to show us
                                Deployment.Current.Dispatcher.BeginInvoke(new LoadMediaItemAtCallback(EnableMediaItemAt), i);                            
                            }
                        }                    
                        Thread.Sleep((int)schema.thumbnailLoadLatency);
                    }                
                    // A stopped run already reported its time before breaking.
                    if (!stopMediaLoading)
                    {
                        ReportTicks("MediaLoaderThread: Total media load time is");                
                    }
                }
            }

            // Both flags are cleared under the same lock Start uses to set them, so a new Start
            // sees a finished thread.
            lock (this.synchronizationObject)
            {                
                stopMediaLoading = false;
                isMediaLoading = false;
            }
        }

        protected static void ResetTicks()
        {
            totalTicks = Environment.TickCount;
        }

        protected static void ReportTicks(string info)
        {
            totalTicks = Environment.TickCount;
        }

        protected virtual void Dispose( bool disposing )
        {
            if( disposing && scrollDelayTimer != null )
            {
                scrollDelayTimer.Dispose();
            }

            // in here we always stop the library from creating thumnails. Presumably we are done with the library
            Stop();
      }

      public void Dispose()
      {
          Dispose( true );
          // Suppressing finalization keeps Stop from running a second time from the finalizer.
          GC.SuppressFinalize( this );
      }
    }
}
