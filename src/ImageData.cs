namespace DlnaApplication
{
    /// <summary>
    /// Image data class which is used at design time to display sample data
    /// </summary>
    public class ImageData
    {
        /// <summary>
        /// Returns all files in the AllFiles folder and its sub-folder
        /// </summary>
        public static string[] AllFilesInImagesFolder()
        {
            // A fixed list; nothing is read from disk, so files added to the package do not show
            // up here until listed.
            return new string[] { 
                "/ApplicationIcon.png",
                "/Background.png",
                "/icons/appbar.feature.settings.rest.png",
                "/icons/wifi.png",
                "/icons/wifi.whitet.png" 
            };
        }
    }
}
