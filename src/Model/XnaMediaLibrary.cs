/*
 * Abstract base for libraries fed by an XnaBackgroundWorker. InitializeLibraryCollection creates
 * the worker once and subscribes to its events. The ids-ready event sets isMediaReadyToUse, and
 * load-state events are re-raised as OnLoadState with this library as sender. Disposing the
 * library disposes the worker.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Xna.Framework.Media;

namespace DlnaApplication.Model
{
    public abstract class XnaMediaLibrary : MediaLibraryBase, IDisposable
    {
        protected XnaBackgroundWorker worker;
        protected bool isInit = false;
        protected Object data;
        public bool isMediaReadyToUse = false;

        public abstract void RefreshLibraryCollection();

        public XnaMediaLibrary(MediaLibraryBase.LibType type) : base(type)
        {
        }
        /// <summary>
        /// Only the first call creates and wires a worker. Later calls keep the existing one, even
        /// when passed a different child.
        /// </summary>
        protected virtual void InitializeLibraryCollection(XnaMediaLibrary child)
        {
            if (worker == null)
            {
                worker = new XnaBackgroundWorker(child);
                worker.onMediaIdsReady += new EventHandler(worker_onMediaIdsReady);
                worker.onLoadState += new EventHandler(worker_onLoadState);
            }
        }
        public void DeInitializeLibraryCollection()
        {
            if (worker != null)
            {
                // Removing a newly created handler works because delegates compare equal by target
                // and method. The worker itself is kept, so a later InitializeLibraryCollection
                // will not subscribe again.
                worker.onMediaIdsReady -= new EventHandler(worker_onMediaIdsReady);
                worker.onLoadState -= new EventHandler(worker_onLoadState);
            }
        }

        //bubble worker_onLoadState
        public event EventHandler OnLoadState;

        protected void worker_onLoadState(object sender, EventArgs e)
        {
            if (OnLoadState != null)
            {
                OnLoadState(this, e);
            }
        }
        private void worker_onMediaIdsReady(object sender, EventArgs e)
        {
            isMediaReadyToUse = true;
        }

        public void stopBackgroundWorks()
        {
            if (worker != null)
            {
                worker.RequestWorker(XnaBackgroundWorker.XnaBwWorkType.stopWorks, null);
            }
        }
        /// <summary>
        /// new hides the base method, so a call through a MediaLibraryBase reference runs only
        /// base.Clear and leaves isInit unchanged.
        /// </summary>
        public new void Clear()
        {
            base.Clear();
            isInit = false;
        }
        public void AddByDispatcher(MediaItemBase item = null)
        {
            if (item != null)
            {
                // Null is ignored. The Add is only queued on the UI dispatcher, so the item is not
                // yet in the collection when this returns.
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() => base.Add(item));
            }
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && worker != null)
            {
                worker.Dispose();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
