/*
 * Holds one video's metadata and builds the strings and images an info page shows for it. Dates
 * are Windows file times and lengths are milliseconds; both are turned into localized text. Images
 * come from imageStream, which is either adopted from a thumbnail or filled from the media COM
 * bridge on the first read of SavedLargeImage. Later reads and LargeImage then reuse that stream.
 * CompareTo orders videos by title.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MediaSharing;
using System.Windows.Media.Imaging;
using DlnaApplication.Utils;

namespace DlnaApplication.Model
{
    public class VideoItem : MediaShareMediaItem,IComparable
    {
        private string title = "";
        private string artist = "";
        private string series = "";
        private VideoType videoType;
        private long publishDate;
        private uint length;

        public string Title
        {
            get { return title; }
            set { title = value; }
        }
        public string Artist
        {
            get { return artist; }
            set { artist = value; }
        } //this set a backing prop.
        public string Series
        {
            get { return series; }
            set { series = value; }
        }
        public VideoType VideoType
        {
            get { return videoType; }
            set { videoType = value; }
        }
        public long PublishDate
        {
            get { return publishDate; }
            set { publishDate = value; }
        }
        public uint Length
        {
            get { return length; }
            set { length = value; }
        }
        /// <summary>
        /// Get-only override that always reports a play icon.
        /// </summary>
        public override bool ShowPlayIcon
        {
            get { return true; }
        }
        
        //MediaInfoViewer page helpers
        public String VideoInfoFolderDate
        {
            get
            {
                // publishDate is read as a Windows file time and converted to local time before
                // the short date is formatted.
                return (this.localizedVideoType() + ", " + DateTime.FromFileTime(this.publishDate).ToShortDateString()).ToString();
            }
        }
        private string localizedVideoType()
        {
            // A videoType outside the listed cases leaves the empty string, so VideoInfoFolderDate
            // then starts with a comma.
            string tempStringVar = "";
            switch (this.videoType)
            {
                  case VideoType.All:
                          tempStringVar = L10n.AppResources.NwwpDLNAVideosAllPivotPageTitleText;
                          break;
                  case VideoType.Movie:
                          tempStringVar = L10n.AppResources.NwwpDLNAVideosAllTabMovieText;
                          break;
                  case VideoType.MusicVideo:
                          tempStringVar = L10n.AppResources.NwwpDLNAVideosAllTabMusicVideoText;
                          break;
                  case VideoType.Other:
                          tempStringVar = L10n.AppResources.NwwpDLNAVideosAllTabOtherText;
                          break;
                  case VideoType.Personal:
                          tempStringVar = L10n.AppResources.NwwpDLNAVideosAllTabPersonalText;
                          break;
                  case VideoType.TVEpisode:
                          tempStringVar = L10n.AppResources.NwwpDLNAVideosAllTabTVEpisodeText;
                          break;
                  default:
                          break;
            }
            return tempStringVar;
        }
        public String VideoInfoDurationDate
        {
            get
            {
                String tempStringVar = "";
                // length is in milliseconds. Anything under 90000 (a minute and a half), including
                // 0, is shown as one minute.
                if (this.length < 90000)
                {
                    tempStringVar = "1 " + L10n.AppResources.NwwpDLNAVideosAllTabMinuteText + ", " + DateTime.FromFileTime(this.publishDate).ToShortDateString();
                }else{
                    // Dividing by 60000.0 keeps the fraction for rounding. Math.Round rounds
                    // halves to even, so 150000 gives 2.5 and then 2, while 125000 gives 2.08 and
                    // also 2.
                    double tmp = Math.Round((this.length / (60 * 1000.0)), 0);
                    tempStringVar = ((int)tmp).ToString() + " " + L10n.AppResources.NwwpDLNAVideosAllTabMinutesText + ", " + DateTime.FromFileTime(this.publishDate).ToShortDateString();
                }
                return tempStringVar;
            }
        }
        
        public VideoItem(uint mediaId) : base(mediaId) { }
        public VideoItem() : base(0) { }
        /// <summary>
        /// A thumbnail that already carries an image stream hands that same stream to this item, so
        /// both read from one shared stream.
        /// </summary>
        public VideoItem(ImageItem thumbnail) : base(thumbnail != null ? thumbnail.MediaId : 0)
        {
            if (thumbnail != null)
            {
                mediaId = thumbnail.MediaId;
                if (thumbnail.ImageStream != null) //rare
                {
                    imageStream = thumbnail.ImageStream;
                }
            }
            else
            {
                mediaId = 0;
            }
            this.thumbnail = thumbnail;
        }
        /// <summary>
        /// Without a thumbnail this does nothing.
        /// </summary>
        public override void LoadThumbnail()
        {
            if(thumbnail!=null)
            {
                thumbnail.LoadThumbnail();
            }
        }
        //When item first get clicked, this is called to collect the info. When it comes back, we set up the action - SavedLargeImage, back from thumbnail is hardly used (it shows a black screen anyway)
        public override ImageItem LargeImage //we shouldn't come in here as the loaded val should be stored in imagestream. We use an imagestream type override - SavedLargeImage
        {
            get
            {
                if (imageStream != null)
                {//Actual logic to use the image if we have have the file
                    // Rewinds the cached stream so conversion starts at its beginning, wherever an
                    // earlier reader left it. Without a cached stream, the base implementation
                    // supplies the image.
                    imageStream.Position = 0;
                    return new ImageItem(this.mediaId, ArtSize.Normal, false, this.rotationAngle, this.aspectRatio, MediaComConverters.MSToByteArray(imageStream));
                }
                return base.LargeImage; 
            }
        }
        public int CompareTo(object obj)
        {
            // Anything that is not a VideoItem, including null, ranks after this item. Otherwise
            // the culture-sensitive string comparison of the titles decides.
            if (obj is VideoItem == false) return -1;
            return this.title.CompareTo((obj as VideoItem).Title);
        }
        public ImageSource SavedLargeImage //hack crash fix
        {
            get
            {
                if (imageStream != null)
                {
                    // Position is reset before decoding and again after, so the next reader of the
                    // shared stream starts at the beginning.
                    imageStream.Position = 0;
                    BitmapImage bt = new BitmapImage();
                    bt.SetSource(imageStream);
                    imageStream.Position = 0;
                    return bt;
                }
                else
                {
                    BitmapImage bt = new BitmapImage();
                    string data;
                    // With no cached stream, the normal-size art is fetched as a string from the
                    // COM bridge. Empty data returns a BitmapImage with no source set.
                    MediaComBridge.mediaShareInterface.GetImage(mediaId, ArtSize.Normal, out data);

                    if (data.Length > 0)
                    {
                        try
                        {
                            // The decoded stream is kept in imageStream, so later reads of this
                            // property and of LargeImage reuse it instead of querying again.
                            imageStream = MediaComConverters.StringToMS(data);
                            bt.SetSource(imageStream);
                        }
                        catch (ArgumentNullException)
                        {
                            // All three catches fall back to the bundled album icon. The first two
                            // exception types derive from ArgumentException, which the last catch
                            // also covers.
                            bt.UriSource = new Uri("/Icons/album_156x156.png", UriKind.Relative);
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            bt.UriSource = new Uri("/Icons/album_156x156.png", UriKind.Relative);
                        }
                        catch (ArgumentException)
                        {
                            bt.UriSource = new Uri("/Icons/album_156x156.png", UriKind.Relative);
                        }
                        
                        
                        if (imageStream != null)
                        {
                            imageStream.Position = 0;
                        }
                    }
                    return bt;
                }
            }
        }
    }
}
