namespace DlnaApplication.Model
{
    /// <summary>
    /// Data structure describing a complete media folder, used to easier access all the necessary items at once.
    /// </summary>
    public class MediaFolder
    {
        /// <summary>
        /// Neither argument is checked, so a null item is stored and returned as given.
        /// </summary>
        public MediaFolder(MediaItemBase i, MediaLibraryBase.LibType t) {
            MediaItem = i;
            LibType = t;
        }

        public MediaItemBase MediaItem { get; set; }
        public MediaLibraryBase.LibType LibType { get; set; }
    }
}
