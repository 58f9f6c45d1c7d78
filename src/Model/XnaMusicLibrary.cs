/*
 * Song library built on XnaMediaLibrary whose contents come from background worker jobs. A single
 * shared all-songs instance from GetAllSongsInstance also listens to its own job results. It
 * records when the song load and the media-id match have finished, so later callers can reuse
 * them. Other instances take a SongCollection and LibType from their creator.
 */
using System;
using System.ComponentModel;
using Microsoft.Xna.Framework.Media;
using System.Windows;

namespace DlnaApplication.Model
{
    public class XnaMusicLibrary : XnaMediaLibrary
    {
        protected static XnaMusicLibrary allsongs;
        private bool isStatic;
        private bool alreadyLoadedSongs = false;
        private bool alreadyLoadedMediaIds = false;
        /// <summary>
        /// True only after both loadSongs and matchSongId have completed without being cancelled;
        /// only the all-songs instance tracks this.
        /// </summary>
        public Boolean AlreadyLoaded
        {
            get { return alreadyLoadedSongs && alreadyLoadedMediaIds; }
        }
        private EventArgs loadEventArgs;

        private XnaMusicItem selectedItem;
        public XnaMusicItem SelectedItem
        {
            get { return selectedItem; }
            set 
            { 
                selectedItem = value; 
            }
        }

        #region Constructor

        public XnaMusicLibrary() : base(LibType.Music)
        {
            CurrentMedia=0;
        }

        public static XnaMusicLibrary GetAllSongsInstance()
        {
            // Singleton ( AllSongs Libray)
            if (allsongs == null)
            {
                allsongs = new XnaMusicLibrary();
                allsongs.isStatic = true;
            }

            return allsongs;
        }

        public XnaMusicLibrary(LibType type) : base(type)
        {
            CurrentMedia = 0;
        }

        public XnaMusicLibrary(uint mediaId, SongCollection songs, LibType type) : base(type)
        {
            CurrentMedia = mediaId;
            data = songs;
        } 

        #endregion

        /// <summary>
        /// The first call queues loadSongs with this library's SongCollection, and the all-songs
        /// instance also hooks XnaMusicLibrary_OnLoadState. Any call made after songs have loaded
        /// passes the stored completion args to worker_onLoadState again.
        /// </summary>
        public void InitializeLibraryCollection()
        {
            if (!isInit)
            {
                isInit = true;
                base.InitializeLibraryCollection(this);

                worker.RequestWorker(XnaBackgroundWorker.XnaBwWorkType.loadSongs, data);

                if (isStatic)
                    OnLoadState += new EventHandler(XnaMusicLibrary_OnLoadState);
            }
            if (alreadyLoadedSongs)
                worker_onLoadState(this, loadEventArgs);
        }

        void XnaMusicLibrary_OnLoadState(object sender, EventArgs e)
        {
            RunWorkerCompletedEventArgs results = e as RunWorkerCompletedEventArgs;
            if (!results.Cancelled)
            {
                XnaBwWorkArg argResult = (results.Result as XnaBwWorkArg);
                if (argResult.type == XnaBackgroundWorker.XnaBwWorkType.loadSongs)
                    alreadyLoadedSongs = true;
                else if (argResult.type == XnaBackgroundWorker.XnaBwWorkType.matchSongId)
                    alreadyLoadedMediaIds = true;
            }
            // Stored even for cancelled or other jobs, so this holds the latest completion, not
            // necessarily the loadSongs one.
            loadEventArgs = e;
               
        }
        /// <summary>
        /// Queues matchSongId with CurrentMedia until a match has completed; repeated calls made
        /// before then queue it again.
        /// </summary>
        public void InitializeLibraryCollection2()
        {
            
            if (!alreadyLoadedMediaIds)
                worker.RequestWorker(XnaBackgroundWorker.XnaBwWorkType.matchSongId, CurrentMedia);
            
        }

        public override void RefreshLibraryCollection()
        {
        }

        /// <summary>
        /// Shallow copy: a new Music-typed library that shares the same item objects and
        /// SelectedItem. It gets no SongCollection, no CurrentMedia and no initialization.
        /// </summary>
        public override MediaLibraryBase Copy()
        {
            XnaMusicLibrary music = new XnaMusicLibrary();
            for (int i = 0; i < Items.Count; i++)
            { 
                music.Add(Items[i]);
            }
            music.SelectedItem = SelectedItem;
            return  music; 
        }
    }
}
