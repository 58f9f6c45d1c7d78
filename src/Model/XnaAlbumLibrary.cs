/*
 * Groups phone picture albums into a media library and gives each album item a cover picture that
 * loads lazily. The library queues album loading and id matching with a background worker, and
 * then asks for high-quality covers only for rows near the visible top row. Each album item finds
 * its cover by descending through first sub-albums and reads the EXIF orientation on a thread-pool
 * thread. It then waits on a shared event and decodes the JPEG on the UI dispatcher, raising
 * property changes so bindings refresh.
 */
using System;
using System.Linq; 
using System.IO.IsolatedStorage; 
using System.Windows; 
using System.Windows.Media; 
using System.Threading; 
using System.Windows.Threading; 
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework;
using Microsoft.Phone;
using ExifLib;

namespace DlnaApplication.Model
{       
    public class XnaAlbumLibrary : XnaMediaLibrary
    {       
        public XnaAlbumLibrary()
            : base(LibType.AlbumPictures)
        {            
        }

        /// <summary>
        /// Stores the id and album so that InitializeLibraryCollection can later hand them to the
        /// background worker.
        /// </summary>
        public XnaAlbumLibrary(uint mediaId, PictureAlbum album)
            : base(LibType.AlbumPictures)
        {           
            this.CurrentMedia = mediaId; 
            this.data = album;
        }

        public void InitializeLibraryCollection()
        {
            // The isInit guard makes repeated calls do nothing, so the loadAlbums and matchAlbumId
            // requests are queued only once per library.
            if (!this.isInit)
            {
                isInit = true;
                base.InitializeLibraryCollection(this);
                this.worker.RequestWorker(XnaBackgroundWorker.XnaBwWorkType.loadAlbums,this.data);
                this.worker.RequestWorker(XnaBackgroundWorker.XnaBwWorkType.matchAlbumId,this.CurrentMedia);
            }
        }

        /// <summary>
        /// Refresh the album library.
        /// </summary>
        public override void RefreshLibraryCollection()
        {
        }

        public void LoadVisibleAlbumPictures(int topIndex)
        {
            // A negative top index requests no pictures.
            if (topIndex >= 0)
            {
                int buffer = 3;      
                int startIndex = ((topIndex - buffer) < 0) ? 0 : (topIndex - buffer);
                // Items sit two per row, so indexCount is the number of rows rounded up. For
                // example, with Count 7 there are 4 rows, and topIndex 2 gives start 0 (2-3 is
                // clamped) and end 3 (2+3 is clamped), which covers items 0 to 6.
                int indexCount = (this.Count / 2) + (this.Count % 2);           
                int endIndex = ((topIndex + buffer) >= indexCount) ? (indexCount - 1) : (topIndex + buffer);

                for (int i = startIndex; i <= endIndex; ++i)
                {
                    int x = i * 2;
                    ((XnaAlbumItem)this[x]).RegisterForHighQualityPicture();
                    // A last row with an odd item count holds only one item.
                    if ((x + 1) < this.Count)
                    {
                        ((XnaAlbumItem)this[x + 1]).RegisterForHighQualityPicture();
                    }
                }
            }
        }        
    }

    public class XnaAlbumItem : XnaImageItem
    {
        public PictureAlbum Album { get; set; }
        private string albumName = null;
        private bool hasRegisteredQualityPicture = false;


        public bool HasRegisteredQualityPicture
        {
            get
            {
                return hasRegisteredQualityPicture;
            }
        }

        /// <summary>
        /// Use this instead of data, as data will be null to start with
        /// </summary>
        public override ImageSource Source
        {
            get
            {
                // While nothing is decoded yet, this getter schedules a cover lookup on the
                // dispatcher and returns null. That lookup happens only when no high-quality load
                // has been registered.
                if (data == null)
                {
                    if (Album != null && !hasRegisteredQualityPicture)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                            ShowAlbumPicture());
                    }
                }
                else if (isDataPictureType)
                {
                    // Pictures still held as a picture type are returned through AdjustableSource
                    // at 100 by 100.
                    return AdjustableSource(100, 100);                    
                }

                return data as ImageSource;
            }
        }

        public string AlbumName
        {
            get
            {
                if (albumName != null)
                {
                    return albumName;
                }
                if (Album != null)
                {
                    return Album.Name;
                }
                return null;
            }
            set
            {
                albumName = value;
                NotifyPropertyChanged("AlbumName");
            }
        }

        public XnaAlbumItem(PictureAlbum album = null)
        {
            this.Album = album;
        }

        public override MediaItemBase.MediaExtendedType MediaType
        {
            get { return MediaItemBase.MediaExtendedType.Album; }
        }

        public void ShowAlbumPicture()
        {
            PictureAlbum innerAlbum = Album;

            Picture picture = null;

            // The loop walks down first sub-albums until it reaches an album that has a picture,
            // or one without sub-albums.
            do
            {
                picture = (innerAlbum.Pictures.Count > 0) ? innerAlbum.Pictures[0] : null;

                if (innerAlbum.Albums.Count > 0 && picture == null)
                {
                    innerAlbum = innerAlbum.Albums[0];
                }
                else
                {
                    break;
                }

            } while (innerAlbum != null);

            if (picture != null)
            {
                this.picture = picture;               
                NotifyPropertyChanged("Source");
            }
        }

        public void RegisterForHighQualityPicture()
        {
            if (!this.hasRegisteredQualityPicture)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(LoadHQPCallback), this);
            }
        }

        private void LoadHQPCallback(object context)
        {
            XnaAlbumItem currentAlbum = context as XnaAlbumItem;
            // The flag is checked and set here on the pool thread, so a second queued callback for
            // the same item skips all the work.
            if (!currentAlbum.hasRegisteredQualityPicture)
            {
                currentAlbum.hasRegisteredQualityPicture = true;
                PictureAlbum tempAlbum = currentAlbum.Album;
                do
                {
                    currentAlbum.picture = (tempAlbum.Pictures.Count > 0) ? tempAlbum.Pictures[0] : null;
                    if (tempAlbum.Albums.Count > 0 && currentAlbum.picture == null)
                    {
                        tempAlbum = tempAlbum.Albums[0];
                    }
                    else
                    {
                        break;
                    }
                } while (tempAlbum != null && currentAlbum.picture == null);

                if (currentAlbum.picture != null)
                {
                    // This stream is used only to read EXIF data and is disposed right away.
                    // DecodeAlbumPicture opens a fresh stream for decoding.
                    System.IO.Stream albumImage = currentAlbum.picture.GetImage();
                    ExifReader exifRead = new ExifReader(albumImage);
                    albumImage.Dispose();

                    // Orientation values not listed here leave rotationAngle unchanged.
                    switch (exifRead.info.Orientation)
                    {
                        case ExifOrientation.TopLeft:
                        case ExifOrientation.Undefined:
                            currentAlbum.rotationAngle = 0;
                            break;
                        case ExifOrientation.TopRight:
                            currentAlbum.rotationAngle = 90;
                            break;
                        case ExifOrientation.BottomRight:
                            currentAlbum.rotationAngle = 180;
                            break;
                        case ExifOrientation.BottomLeft:
                            currentAlbum.rotationAngle = 270;
                            break;
                    }
                }
                // The shared event starts signalled, so this wait returns at once unless the event
                // has been reset elsewhere.
                AlbumSyncEvent.AlbumEvent.WaitOne();
                // The decode is marshalled to the UI dispatcher because it assigns data and raises
                // property changes that bindings read.
                Deployment.Current.Dispatcher.BeginInvoke(new DecodeAlbumPictureDelegate(DecodeAlbumPicture), currentAlbum);
            }
        }

        private void DecodeAlbumPicture(XnaAlbumItem album)
        {
            try 
            {
                using (System.IO.Stream albumImage = album.picture.GetImage())
                {
                    // Decodes the cover at 200 by 200 rather than full size.
                    album.data = PictureDecoder.DecodeJpeg(albumImage, 200, 200);
                }

                // If we have a rotation angle we need to notify so it happens instantly
                if (album.RotationAngle != 0)
                {
                    // Raising this change lets the view apply a non-zero rotation as soon as the
                    // image appears.
                    album.NotifyPropertyChanged("RotationAngle");
                }

            }
            catch (ArgumentException)
            {
                // A picture that cannot be decoded shows the placeholder image instead.
                album.data = DummyMedia.DummyImage;
            }
            catch (NullReferenceException) // Thrown if picture equals null. Bug in MS libraries which prevent try-catch-append.
            {
                album.data = DummyMedia.DummyImage;
            }
            // Clearing this flag makes the Source getter return data directly instead of going
            // through AdjustableSource.
            isDataPictureType = false;
            album.NotifyPropertyChanged("Source");            
        }

        delegate void DecodeAlbumPictureDelegate(XnaAlbumItem album);
    }

    internal class AlbumSyncEvent
    {
        private static ManualResetEvent albumEvent;

        private AlbumSyncEvent() { }

        public static ManualResetEvent AlbumEvent
        {
            get
            {
                if (albumEvent == null)
                {
                    // The event is created lazily on first access and starts signalled.
                    albumEvent = new ManualResetEvent(true);
                }
                return albumEvent;
            }
        }
    }
}
