namespace DlnaApplication.Model
{
    using Microsoft.Xna.Framework.Media;

    /// <summary>
    /// Library to store image media files.
    /// </summary>
    public class XnaImageLibrary : XnaMediaLibrary
    {
        /// <summary>
        /// Initializes a new instance of the XnaImageLibrary class.
        /// </summary>
        public XnaImageLibrary()
            : base(LibType.Pictures)
        {
            // Zero marks that no media is selected.
            CurrentMedia = 0;
        }

        /// <summary>
        /// Initializes a new instance of the XnaImageLibrary class.
        /// </summary>
        /// <param name="type">Specified the library type.</param>
        public XnaImageLibrary(LibType type)
            : base(type) 
        {
            CurrentMedia = 0;
        }

        /// <summary>
        /// Initializes a new instance of the XnaImageLibrary class.
        /// </summary>
        /// <param name="mediaId">Current media id, mediaId = 0 if no media is in place.</param>
        /// <param name="pictures">PictureCollection object.</param>
        /// <param name="type">Specified the library type.</param>
        public XnaImageLibrary(uint mediaId, PictureCollection pictures, LibType type)
            : base(type)
        {
            CurrentMedia = mediaId;
            data = pictures;
        }

        /// <summary>
        /// Initializes the image library, depending on the used type.
        /// </summary>
        public void InitializeLibraryCollection()
        {
            // Initialization runs only once per instance. Later calls return without requesting
            // the workers again.
            if (!this.isInit)
            {
                // The flag is set before any work starts, so a call that re-enters while
                // initialization is running also returns early.
                this.isInit = true;
                base.InitializeLibraryCollection(this);
                this.worker.RequestWorker(XnaBackgroundWorker.XnaBwWorkType.loadPictures, this.data);
                // This is requested after the picture load, and it passes the id stored at
                // construction time.
                this.worker.RequestWorker(XnaBackgroundWorker.XnaBwWorkType.matchPictureId, CurrentMedia);
            }
        }

        /// <summary>
        /// Refresh the image library.
        /// </summary>
        public override void RefreshLibraryCollection()
        {
        }
    }
}
