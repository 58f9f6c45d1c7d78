/*
 * Favorite-pictures form of XnaMediaLibrary that gets its contents by queueing jobs on the
 * background worker rather than reading them itself.
 */
using Microsoft.Xna.Framework.Media;
using System.Collections.Generic;
using System.Windows;

namespace DlnaApplication.Model
{
    public class XnaFavorateLibrary : XnaMediaLibrary
    {
        public XnaFavorateLibrary() : base(LibType.FavoritePictures)
        {
            CurrentMedia = 0;
        }

        public XnaFavorateLibrary(uint mediaId, PictureCollection pictures)
            : base(LibType.FavoritePictures)
        {
            CurrentMedia = mediaId;
            data = pictures;
        }

        /// <summary>
        /// Runs only once per instance. loadFavorites is queued first, then syncXnaPictures for the
        /// given library when one is passed.
        /// </summary>
        public void InitializeLibraryCollection(XnaImageLibrary syncLibrary=null)
        {
            if (!isInit)
            {
                isInit = true;
                base.InitializeLibraryCollection(this);

                worker.RequestWorker(XnaBackgroundWorker.XnaBwWorkType.loadFavorites, null);
                if (syncLibrary != null)
                    worker.RequestWorker(XnaBackgroundWorker.XnaBwWorkType.syncXnaPictures, syncLibrary);
           }
        }

        /// <summary>
        /// Stops this library's running jobs before queueing refreshFavorites; XnaSplittedLibrary
        /// answers that job's completion with DoDefragment.
        /// </summary>
        public override void RefreshLibraryCollection()
        {
            // Make sure to stop all background works related to this Library
            stopBackgroundWorks();

            // Request to Refresh the List
            if (worker != null)
            {
                worker.RequestWorker(XnaBackgroundWorker.XnaBwWorkType.refreshFavorites, null);
            }
        }
    }
}
