/*
 * Media items backed by the media sharing bridge, mostly images. MediaShareMediaItem derives
 * MediaType from Class and creates a placeholder thumbnail on demand. ImageItem is its own
 * thumbnail: it owns a BitmapImage shown through an Image control created on first use. That
 * bitmap is filled from supplied bytes or a stream, or fetched by id through MediaComBridge on a
 * BackgroundWorker, with rotation applied and a bundled icon used when the data is empty or fails.
 * Bitmap work runs on the dispatcher, and constructors called off that thread block until it is
 * done.
 */
using System.Windows;
using DlnaApplication.Utils;
using System;
using MediaSharing;
using System.IO;

namespace DlnaApplication.Model
{
    public abstract class MediaShareMediaItem : MediaItemBase
    {
        public enum BorderType { None, Green, Dashed };

        protected ImageItem thumbnail;

        protected MediaShareMediaItem(uint mediaId)
            : base(mediaId)
        {

        }

        /// <summary>
        /// Class never returns NotSpecified and throws for unlisted types before this switch runs.
        /// </summary>
        public override MediaExtendedType MediaType
        {
            get
            {
                switch (Class)
                {
                    case ClassType.Image:
                        return MediaExtendedType.Photo;
                    case ClassType.ExternalImage:
                        return MediaExtendedType.IntegratedPhoto;
                    case ClassType.Music:
                        return MediaExtendedType.Music;
                    case ClassType.Video:
                        return MediaExtendedType.Video;
                    default:
                        throw new NotSupportedException("Can't find media type for class " + Class);
                }
            }
        }

        #region Commonly used for Albums and collections
        /// <summary>
        /// A missing thumbnail is replaced by ImageItem(0); id 0 keeps that constructor from
        /// starting a server load, so the result is an empty placeholder.
        /// </summary>
        public virtual ImageItem Thumbnail
        {
            get
            {
                if (thumbnail == null) thumbnail = new ImageItem(0);
                return thumbnail;
            }
            set
            {
                thumbnail = value;
            }
        }

        /// <summary>
        /// After this, the next read of Thumbnail creates a new placeholder rather than returning
        /// null.
        /// </summary>
        public virtual void UnloadThumbnail()
        {
            Thumbnail = null;
        }

        public virtual bool IsThumbnail()
        {
            return false;
        }

        public uint Ordinal { get; set; }

        #endregion

        public abstract void LoadThumbnail();
    }

    public class ImageItem : MediaShareMediaItem
    {
        /// <summary>
        /// Set only by the constructors; when true, the constructor starts no load and
        /// StartImageLoader throws.
        /// </summary>
        private bool isAsynchronousLoading;
        /// <summary>
        /// Set inside the dispatcher callbacks of LoadThumbnail and cleared by UnloadThumbnail; a
        /// COMException leaves it false, so a later call fetches again.
        /// </summary>
        private bool isLoaded;

        protected MediaSharing.ArtSize artSize;
        private System.Windows.Media.Imaging.BitmapImage bitmapImage;
        private System.Windows.Controls.Image image;

        public MediaSharing.ArtSize Size 
        {
            get { return artSize;} 
        }
        string name = "";
        long publishDate;
        string key;
        
        /// <summary>
        /// Bytes take priority: when given, the image is built from them and the constructor
        /// returns without contacting the server. Without bytes, a synchronous item with mediaId
        /// above 0 starts a background fetch; id 0 or asynchronous loading leaves the bitmap unset.
        /// </summary>
        public ImageItem(uint mediaId, MediaSharing.ArtSize artSize = MediaSharing.ArtSize.Thumbnail, bool setAsynchronousLoading = false, int inRotationAngle = 0, double inAspectRatio = 0, byte[] imagebytes = null)
            : base(mediaId)
        {
            aspectRatio = inAspectRatio;
            rotationAngle = inRotationAngle;
            isAsynchronousLoading = setAsynchronousLoading;
            this.artSize = artSize;
            // Used only off the dispatcher thread: the caller blocks until the posted work has
            // created the bitmap, so the constructor never returns with bitmapImage unset.
            System.Threading.ManualResetEvent waitforme = new System.Threading.ManualResetEvent(false);   
                                       
            if (imagebytes != null)
            {                                
                if (Deployment.Current.Dispatcher.CheckAccess())
                {
                    imageStream = new System.IO.MemoryStream(imagebytes);
                    CreateEmptyImage();
                    bitmapImage.SetSource(imageStream);
                }
                else
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        imageStream = new System.IO.MemoryStream(imagebytes);
                        CreateEmptyImage();
                        bitmapImage.SetSource(imageStream);
                        waitforme.Set();
                    });
                    waitforme.WaitOne();
                }
                return;
            }

            if(!isAsynchronousLoading && (mediaId > 0))
            {
                StartImageLoader();
            }
        }

        /// <summary>
        /// Requires a stream, since null throws NotSupportedException, and reads it from its
        /// current position; LargeImage rewinds it before calling. No server load is started.
        /// </summary>
        public ImageItem(uint mediaId, MediaSharing.ArtSize artSize, bool setAsynchronousLoading, int inRotationAngle, double inAspectRatio, Stream imageStream)
            : base(mediaId)
        {
            aspectRatio = inAspectRatio;
            rotationAngle = inRotationAngle;
            isAsynchronousLoading = setAsynchronousLoading;
            this.artSize = artSize;
            this.imageStream = imageStream;
            System.Threading.ManualResetEvent waitforme = new System.Threading.ManualResetEvent(false);
            if (imageStream == null)
            {
                throw new NotSupportedException();
            }
            else if (Deployment.Current.Dispatcher.CheckAccess())
            {
                CreateEmptyImage();
                bitmapImage.SetSource(imageStream);
            }
            else
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        CreateEmptyImage();
                        bitmapImage.SetSource(imageStream);
                        waitforme.Set();
                    });
                waitforme.WaitOne();
            }            
        }

        /// <summary>
        /// Created on first access; Width, Height and Source all go through this, so touching any
        /// of them creates the control.
        /// </summary>
        public System.Windows.Controls.Image Image
        {
            get
            {
                if (image == null)
                {
                    image = new System.Windows.Controls.Image();
                }
                return image;
            }
            set
            {
                image = value;
            }
        }

        public double Width
        {
            get
            {
                return Image.Width;
            }
            set { Image.Width = value; }
        }

        public double Height
        {
            get
            {
                return Image.Height;
            }
            set { Image.Height = value; }
        }

        public System.Windows.Media.ImageSource Source
        {
            get
            {
                return Image.Source;
            }
            set
            {
                Image.Source = value;
            }
        }

        /// <summary>
        /// Unlike the base, which builds a new item, a readable stream returns this same item,
        /// creating the bitmap from the rewound stream only if none exists yet. An unreadable
        /// stream is dropped, and the base builds a Normal-size item that loads from the server.
        /// </summary>
        public override ImageItem LargeImage
        {
            get
            {
                if (imageStream != null && imageStream.CanRead)
                {                    
                    imageStream.Position = 0;
                    if (bitmapImage == null)
                    {
                        System.Threading.ManualResetEvent waitforme = new System.Threading.ManualResetEvent(false); 
                        if (Deployment.Current.Dispatcher.CheckAccess())
                    {
                        CreateEmptyImage();
                        bitmapImage.SetSource(imageStream);
                    }
                    else
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                            {                            
                                CreateEmptyImage();
                                bitmapImage.SetSource(imageStream);
                                waitforme.Set();
                            });
                                waitforme.WaitOne();
                            }            
                    }
                    return this;
                }
                else
                {
                    imageStream = null;
                    return base.LargeImage;
                }
            }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public long PublishDate
        {
            get { return publishDate; }
            // FromFileTime reads the value as a Windows file time and converts it to local time.
            // The "Y" format keeps only the year and month, so items from the same month share a
            // Key.
            set { publishDate = value; Key = System.DateTime.FromFileTime(publishDate).ToString("Y"); }
        }

        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        /// <summary>
        /// An ImageItem is its own thumbnail. Assigning one throws, which is why LoadAllThumbnails
        /// assigns thumbnails only to non-image items and why UnloadThumbnail is overridden here.
        /// </summary>
        public override ImageItem Thumbnail
        {
            get
            {
                return this;
            }
            set
            {
                throw new InvalidOperationException("Can't set a thumbnail for a thumbnail!");
            }
        }

        /// <summary>
        /// Replaces any current bitmap with an empty one and shows it, discarding what was
        /// displayed.
        /// </summary>
        public void CreateEmptyImage()
        {
            bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
            Source = bitmapImage;
        }

        #region Fetch Data from Server

        /// <summary>
        /// Blanks the image first, then runs LoadThumbnail on a BackgroundWorker so the server call
        /// stays off the calling thread.
        /// </summary>
        public void StartImageLoader()
        {
            if (isAsynchronousLoading)
            {
                throw new NotSupportedException();
            }

            CreateEmptyImage();
            System.ComponentModel.BackgroundWorker loadImage = new System.ComponentModel.BackgroundWorker();
            loadImage.DoWork += RunBackgroundWorker;
            loadImage.RunWorkerAsync();
        }

        private void RunBackgroundWorker(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            LoadThumbnail();
        }

        /// <summary>
        /// Returns at once when already loaded. Otherwise it fetches the encoded image string for
        /// this id and size, and does all bitmap work in a posted dispatcher call.
        /// </summary>
        public override void LoadThumbnail()
        {
            if (isLoaded)
            {
                return;
            }

            try
            {
                string imageData;
                MediaSharing.MediaComBridge.mediaShareInterface.GetImage(mediaId, artSize, out imageData);

                // An empty string means there is no data; that branch shows the bundled album icon
                // instead.
                if (imageData.Length > 0)
                {
                    System.IO.Stream imageDataStream = Utils.MediaComConverters.StringToMS(imageData);

                    Deployment.Current.Dispatcher.BeginInvoke(delegate
                    {
                        System.IO.Stream rotatedStream;
                        // An angle of 0 uses the decoded stream as is; any other angle rewinds it
                        // and passes the angle and aspect ratio to RotateStream.
                        if (rotationAngle == 0)
                        {
                            rotatedStream = imageDataStream;
                        }
                        else
                        {
                            imageDataStream.Position = 0;
                            rotatedStream = Utils.MediaComImage.RotateStream(imageDataStream, rotationAngle,aspectRatio);
                        }
                        try
                        {
                            bitmapImage.SetSource(rotatedStream);
                        }
                        catch (InvalidOperationException)
                        {
                            // A stream the bitmap cannot decode falls back to the bundled icon
                            // instead of failing.
                            bitmapImage.UriSource = new Uri("/Icons/album_156x156.png", UriKind.Relative);
                        }
                        // Sizes the Image control to the bitmap's pixel dimensions.
                        Image.Height = bitmapImage.PixelHeight;
                        Image.Width = bitmapImage.PixelWidth;
                        // Both streams are closed once the bitmap has read them.
                        rotatedStream.Close();
                        imageDataStream.Close();
                        isLoaded = true;
                    });
                }
                else
                {
                    Deployment.Current.Dispatcher.BeginInvoke(delegate
                    {
                        bitmapImage.UriSource = new Uri("/Icons/album_156x156.png", UriKind.Relative);
                        Image.Height = bitmapImage.PixelHeight;
                        Image.Width = bitmapImage.PixelWidth;
                        isLoaded = true;
                    });
                }
            }
            catch (ArgumentException)
            {
                // An ArgumentException from fetching or converting shows the icon and marks the
                // item loaded, so it is not retried.
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    bitmapImage.UriSource = new Uri("/Icons/album_156x156.png", UriKind.Relative);
                    isLoaded = true;
                });
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // A COMException from the bridge is only traced; isLoaded stays false and the
                // bitmap is left as it was.
                Utils.DebugUtils.printExceptionToTrace("Error loading Image ", ex);
            }
        }

        /// <summary>
        /// Blanks the bitmap and clears isLoaded so the next LoadThumbnail fetches again; Thumbnail
        /// is not touched, because its setter throws here.
        /// </summary>
        public override void UnloadThumbnail()
        {
                
            CreateEmptyImage();
            isLoaded = false;
        }

        /// <summary>
        /// True for the Thumbnail and TinyThumbnail sizes; any other ArtSize, such as Normal, gives
        /// false.
        /// </summary>
        public override bool IsThumbnail()
        {
            return Size == MediaSharing.ArtSize.Thumbnail || Size == MediaSharing.ArtSize.TinyThumbnail;
        }

        #endregion
    }
    /// <summary>
    /// A Normal-size ImageItem carrying a title; a synchronous item with an id above 0 starts
    /// loading from the server in the base constructor.
    /// </summary>
    public class AlbumImageItem : ImageItem
    {
        public AlbumImageItem(uint mediaId, string name, bool asynchronousLoading = false)
            : base(mediaId, MediaSharing.ArtSize.Normal, asynchronousLoading)
        {
            artSize = MediaSharing.ArtSize.Normal;
            title = name;
        }

        string title;
        public string Title
        {
            get { return title; }
            set { title = value; }
        }
    }
}
