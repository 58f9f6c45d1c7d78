/*
 * Lays out image items from an XnaMediaLibrary as a bindable grid. XnaSplittedLibrary is an
 * observable list of XnaSplittedItem rows, each with four slots that start as a shared
 * placeholder; only the first splitNum slots take real items. InitializeLibrary or Append attach
 * it to a master library, whose Add notifications fill slots at the end and whose Remove
 * notifications turn a slot back into a placeholder. A completed refreshFavorites job triggers
 * DoDefragment, which packs items forward and drops emptied rows. PlayLists is a separate name,
 * count and visibility record that raises its change notices on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Microsoft.Xna.Framework.Media;

namespace DlnaApplication.Model
{
    /// <summary>
    /// Only IsVisible raises PropertyChanged; setting Name or Count notifies no one.
    /// </summary>
    public class PlayLists : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public int Count { get; set; }
        
        private bool isvisible;
        public bool IsVisible
        {
            get { return isvisible; }
            set 
            {
                isvisible = value;
                NotifyPropertyChanged("IsVisible");
            }
        }
    
        #region INotifyPropetyChanged
        // Implement INotifyPropertyChanged interface.
        public event PropertyChangedEventHandler PropertyChanged;
        // Notify Silverlight that a property has changed.
        public void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                // Raises the event at once when already on the UI thread, otherwise queues it
                // there, so bound controls are only updated from the UI thread.
                if (Deployment.Current.Dispatcher.CheckAccess())
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                    return;
                }
                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                });
            }
        }
        #endregion

    }


    #region for XnaSplittedLibrary

    public class XnaSplittedLibrary : System.Collections.ObjectModel.ObservableCollection<XnaSplittedItem>
    {
        // manages up to 4 rows per col
        private const int splitNumFixed = 4;

        #region Properties

        /// <summary>
        /// One placeholder instance, shared by every row of every XnaSplittedLibrary, that stands
        /// in for empty slots.
        /// </summary>
        public static XnaAlbumItem dummyImageItem = new XnaAlbumItem(null);

        /// <summary>
        /// Slots per row that take real items, capped at splitNumFixed; it stays 0 until
        /// InitializeLibrary or Append runs.
        /// </summary>
        private int splitNum { get; set; }

        private XnaMediaLibrary masterLibrary;

        /// <summary>
        /// Set only when a load completes while OnLoaded has a handler; Append does nothing until
        /// then.
        /// </summary>
        bool isInitializeLoaded = false;

        public event EventHandler OnLoaded;

        #endregion

        #region Constructor
        public XnaSplittedLibrary() { }

        #endregion

        #region Initialize related to Call backs and Events
        /// <summary>
        /// A null library is ignored. Removing each handler before adding it keeps a repeated call
        /// for the same library from subscribing twice. Rows are not built here; they come from the
        /// library's later Add notifications.
        /// </summary>
        public void InitializeLibrary(XnaMediaLibrary library, int splitNum) 
        {
            if (library == null) return;

            library.OnLoadState -= new EventHandler(library_OnLoadState);
            library.OnLoadState += new EventHandler(library_OnLoadState);
            this.splitNum = (splitNum > splitNumFixed) ? splitNumFixed : splitNum;

            library.CollectionChanged -= library_CollectionChanged;
            library.CollectionChanged += library_CollectionChanged;
            this.masterLibrary = library;
        }

        /// <summary>
        /// Hides ObservableCollection.Clear so it also detaches from the master library; later
        /// notifications then cannot refill the emptied list.
        /// </summary>
        public new void Clear()
        {
            base.Clear();
            if (this.masterLibrary != null)
            {
                masterLibrary.OnLoadState -= new EventHandler(library_OnLoadState);
                masterLibrary.CollectionChanged -= library_CollectionChanged;
            }
        }

        #endregion

        #region merge with addtional library

        /// <summary>
        /// Switches the source to another image library and lays out its current items after the
        /// existing rows, always in a new row. Returns false and changes nothing unless a load has
        /// completed with an OnLoaded handler and the library is an XnaImageLibrary.
        /// </summary>
        public Boolean Append(XnaMediaLibrary library, int splitNum)
        {
            Boolean result = false;


            if(isInitializeLoaded && library is XnaImageLibrary)
            {
                this.splitNum = (splitNum > splitNumFixed) ? splitNumFixed : splitNum;

                if (this.masterLibrary != null)
                {
                    masterLibrary.OnLoadState -= new EventHandler(library_OnLoadState);
                    masterLibrary.CollectionChanged -= library_CollectionChanged;
                }

                this.masterLibrary = library;
                this.masterLibrary.OnLoadState += new EventHandler(library_OnLoadState);
                this.masterLibrary.CollectionChanged += library_CollectionChanged;

                library_CollectionAdded(this.masterLibrary, false);

                result = true;
            }
            return result;
        }

        #endregion

        #region Call backs from the InitializedLibrary
        void library_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    library_CollectionAdded(e.NewItems);
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    library_CollectionRemoved(e.OldStartingIndex, e.OldItems);
                    break;
            }
        }

        /// <summary>
        /// Uses the last row when allowed, else a fresh one, and appends another row whenever a row
        /// refuses an item. E.g. splitNum 3, no rows and 7 items give rows holding 3, 3 and 1; 2
        /// more items then fill that last row to 3. Every item must be an XnaImageItem or the
        /// foreach cast throws.
        /// </summary>
        void library_CollectionAdded(System.Collections.IList newItems, Boolean addToExistingRow=true)
        {
            XnaSplittedItem splittedItem = (addToExistingRow) ? ((Count > 0) ? this[Count - 1] : null) : null;

            // Create a New Splitted Item
            if (splittedItem == null)
            {
                splittedItem = new XnaSplittedItem (splitNum,splitNumFixed, dummyImageItem);
                this.Add(splittedItem);
            }

            foreach (XnaImageItem imageItem in newItems)
            {
                // Add refuses once the row's visible slots are filled. Its fill position only
                // moves forward, so holes left by removals are not reused.
                if (!splittedItem.Add(imageItem))
                {
                    splittedItem = new XnaSplittedItem(splitNum, splitNumFixed, dummyImageItem);
                    this.Add(splittedItem);
                    splittedItem.Add(imageItem);
                }
            }
        }

        /// <summary>
        /// Puts a placeholder where each removed item was instead of shifting later items. The grid
        /// keeps its shape until DoDefragment packs it.
        /// </summary>
        void library_CollectionRemoved(int index, System.Collections.IList removeItems)
        {
            int rowIndex = 0;
            Boolean replaced = false;
            foreach (XnaImageItem imageItem in removeItems)
            {
                // Append and defragment leave rows that do not follow the library's index: find the item's row
                for (rowIndex = 0; rowIndex < Count; rowIndex++)
                {
                    if (this[rowIndex].Replace(imageItem, dummyImageItem))
                    {
                        replaced = true;
                        break;
                    }
                }
            }
            // The slots changed inside rows, not in this list, so a Reset makes views re-read the
            // rows; nothing is raised if no row held any of the items.
            if (replaced)
                OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }

        // Music App Refresh using Initialize again
        void library_OnLoadState(object sender, EventArgs e)
        {
            RunWorkerCompletedEventArgs results = e as RunWorkerCompletedEventArgs;
            if (!results.Cancelled)
            {
                XnaBwWorkArg argResult = (results.Result as XnaBwWorkArg);
                switch (argResult.type)
                {

                    case XnaBackgroundWorker.XnaBwWorkType.loadAlbums:
                        // for future refreshes
                        break;

                    // the photo library has to pack-up images to remove blanks
                    case XnaBackgroundWorker.XnaBwWorkType.refreshFavorites:
                        DoDefragment();
                        break;
                }

                // isInitializeLoaded is set only here, so Append stays disabled until a load has
                // completed while an OnLoaded listener is attached.
                if (OnLoaded != null)
                {
                    isInitializeLoaded = true;
                    OnLoaded(this, e);
                }
            }
        }

        #endregion

        #region defragment List

        /// <summary>
        /// Packs items forward in scan order. Each hole's position is queued, and each later real
        /// item moves into the oldest queued hole, leaving its old slot as the newest hole. Only
        /// the first splitNum slots of a row are scanned. E.g. splitNum 2 with rows [A, hole] and
        /// [hole, B]: row 0 queues (0,1); row 1 queues (1,0), then B moves to (0,1) and (1,1) is
        /// queued. Row 1 now counts 2 holes, so it is removed with both entries, leaving [A, B].
        /// </summary>
        void DoDefragment()
        {
            Boolean replaced = false;
            int removedCount = 0;
            System.Windows.Media.PointCollection emptyHoleIndexes = new System.Windows.Media.PointCollection();

            for (int i = 0; i < this.Count; i++)
            {
                // PointF.X is ColIndex , PointF.Y is RwoIndex
                for (int j = 0; j < splitNum; j++)
                {
                    // Detecting Hole
                    if (this[i].RowItems[j].Source == null)
                    {
                        emptyHoleIndexes.Add(new System.Windows.Point(i, j));
                        removedCount++;
                    }
                    else if (emptyHoleIndexes.Count > 0)
                    {
                        int replaceColIndex = (int)(emptyHoleIndexes[0].X);
                        int replaceRowIndex = (int)emptyHoleIndexes[0].Y;
                        // The item moves into the oldest hole and the placeholder into its old
                        // slot; Replace does not change either row's fill position.
                        this[replaceColIndex].Replace(replaceRowIndex, this[i].RowItems[j]);
                        this[i].Replace(j, dummyImageItem);
                        
                        emptyHoleIndexes.RemoveAt(0);
                        emptyHoleIndexes.Add(new System.Windows.Point(i,j));
                        replaced = true;
                        // The item left this row (unless it only moved within it): its slot is a hole now
                        if (replaceColIndex != i)
                        {
                            removedCount++;
                        }
                    }
                }
            
                // A row whose visible slots all ended empty is removed, and i-- revisits the row
                // that shifts into index i. That row's holes are the last splitNum queued entries,
                // so dropping them keeps the queue pointing at rows that still exist.
                if (removedCount == splitNum)
                {
                    this.RemoveAt(i--);
                    for (int k = 0; k < splitNum; k++)
                    {
                        emptyHoleIndexes.RemoveAt(emptyHoleIndexes.Count-1);
                    }
                }
                removedCount = 0;
            }

            if (replaced)
                this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
        #endregion
    }

    public class XnaSplittedItem
    {
        #region property
        public System.Collections.ObjectModel.ObservableCollection<XnaImageItem> RowItems { get { return this.rowItems; } }
        private System.Collections.ObjectModel.ObservableCollection<XnaImageItem> rowItems = new System.Collections.ObjectModel.ObservableCollection<XnaImageItem>();

        #endregion

        #region constructor
        /// <summary>
        /// Every slot starts as the shared placeholder. visibleCount is visiblePerRow capped at
        /// maxPerRow, and Add never fills the slots past it.
        /// </summary>
        public XnaSplittedItem(int visiblePerRow, int maxPerRow, XnaImageItem dummyItem)
        {
            for (int i = 0; i < maxPerRow; i++)
            {
                this.rowItems.Add(dummyItem);
            }
            this.visibleCount = visiblePerRow > maxPerRow ? maxPerRow : visiblePerRow;
        } 
        #endregion

        /// <summary>
        /// Fills slots left to right and returns false for null or once visibleCount slots are
        /// used. Inserting at currFilledIndex pushes the old occupant one place right, where the
        /// incremented index removes it, so the row length never changes.
        /// </summary>
        public Boolean Add(XnaImageItem item)
        {
            Boolean result = false;
            if (item != null && currFilledIndex < visibleCount)
            {
                this.rowItems.Insert(currFilledIndex, item);
                this.rowItems.RemoveAt(++currFilledIndex);
                result = true;
            }

            return result;
        }
        /// <summary>
        /// Looks the item up by IndexOf, so only its first slot in this row changes; returns false
        /// when the item is absent.
        /// </summary>
        public Boolean Replace(XnaImageItem replaceFrom, XnaImageItem replaceTo)
        {
            return Replace(this.rowItems.IndexOf(replaceFrom), replaceTo);
        }

        public Boolean Replace(int index, XnaImageItem replaceTo)
        {
            Boolean result = false;
            // if thats true , it has blank
            if ( index >= 0 && index < rowItems.Count)
            {
                this.rowItems.Insert(index, replaceTo);
                this.rowItems.RemoveAt(index + 1);
                result = true;
            }
            return result;
        }

        #region Private attribute
        private int currFilledIndex = 0;
        private int visibleCount;
        #endregion
    }
    #endregion
}
