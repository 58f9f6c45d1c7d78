namespace DlnaApplication.Model
{
    /// <summary>
    /// Media type of a slideshow item as stored in the slideshow database.
    /// The values are those of MediaSharing.MediaType (Music, Photo, Video).
    /// </summary>
    public enum MediaClass
    {
        Music = 0,
        Picture = 1,
        Video = 2
    }
}
