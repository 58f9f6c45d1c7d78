/*
 * Base for every media entry the views bind to. It holds the media id, an optional image stream,
 * rotation and aspect ratio, and raises PropertyChanged on the dispatcher thread. The border
 * properties store nothing: each read compares this item's id with what DMR.instance.SharingStatus
 * last shared, and a matching read also registers the item there. Setting a border property to
 * false removes it from SharingStatus, and any set raises notifications so bindings read the
 * getters again. IsSelected also consults the slideshow id list in AppUtils, and Class maps the
 * runtime type onto the enums used elsewhere.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using DlnaApplication.Utils;

namespace DlnaApplication.Model
{
    public abstract class MediaItemBase : INotifyPropertyChanged
    {
        /// <summary>
        /// The unique identifier of the media item
        /// </summary>
        protected uint mediaId = undefinedMediaId;

        protected double aspectRatio;
        protected int rotationAngle;
        /// <summary>
        /// Raw image data read by LargeImage, which rewinds it to position 0 before use and sets it
        /// to null once it can no longer be read.
        /// </summary>
        protected Stream imageStream;
        /// <summary>
        /// Holds a true result found in the slideshow list; see IsSelected.
        /// </summary>
        bool isSelected = false;
       /// <summary>
       /// -1 means the item has no playlist position; IsAlbumBorderVisible treats any negative
       /// value that way.
       /// </summary>
       private int playlistindex = -1;
        /// <summary>
        /// The default value we set to MediaId
        /// </summary>
        public static uint undefinedMediaId = 0xFFFFFFFF;

        /// <summary>
        /// Values returned by Class; Class itself never returns NotSpecified, which
        /// MediaShareMediaLibrary.MediaClass uses for an empty library.
        /// </summary>
        public enum ClassType { Image, ExternalImage, Video, Music, NotSpecified };
        public enum MediaExtendedType { Music, Photo, Video, IntegratedPhoto, RemoteObject, Album };

        public event PropertyChangedEventHandler PropertyChanged;

        public abstract MediaExtendedType MediaType
        {
            get;
        }

        public MediaItemBase()
        {
            mediaId = undefinedMediaId;
        }

        public MediaItemBase(uint mediaId)
        {
            this.mediaId = mediaId;
        }

        public uint MediaId
        {
            get { return mediaId; }
            set { mediaId = value; NotifyPropertyChanged("MediaId"); }
        }

        /// <summary>
        /// Recomputed on every read. It is true only while SharingStatus.Sharing is set and this
        /// item's MediaId equals that of LastSuccessfullyShared. A true read also calls
        /// AddVisibleBorder, so merely binding to the property registers the item.
        /// </summary>
        public bool IsBorderVisible
        {
            get
            {
                bool isshared = false;
                if (DMR.instance.SharingStatus.LastSuccessfullyShared != null)
                {
                    if (mediaId == DMR.instance.SharingStatus.LastSuccessfullyShared.MediaId && DMR.instance.SharingStatus.Sharing)
                    {
                        DMR.instance.SharingStatus.AddVisibleBorder(this);
                        isshared = true;
                    }
                }
                return isshared;
            }
            // The value is not stored. False removes the border for this id from SharingStatus,
            // and either value raises the notification so the binding re-reads the getter.
            set
            {
                if(!value)
                {
                    DMR.instance.SharingStatus.RemoveBorder(mediaId);
                }
                NotifyPropertyChanged("IsBorderVisible");
            }
        }

        /// <summary>
        /// Same test as IsBorderVisible, but against the item of LastSuccessfullySharedMediaFolder
        /// and regardless of its LibType; a null at any step gives false.
        /// </summary>
        public bool IsFolderBorderVisible
        {
            get
            {
                bool isshared = false;
                if (DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder != null)
                {
                    if (DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder.MediaItem != null)
                    {
                        if (mediaId == DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder.MediaItem.MediaId && DMR.instance.SharingStatus.Sharing)
                        {
                            DMR.instance.SharingStatus.AddVisibleFolderBorder(this);
                            isshared = true;
                        }
                    }
                }
                return isshared;
            }
            // Clearing one folder border notifies all six folder-style properties, because each
            // compares against the same shared folder item and would otherwise keep showing a
            // stale border.
            set
            {
                if(!value)
                {
                    DMR.instance.SharingStatus.RemoveFolderBorder(mediaId);
                }
                NotifyPropertyChanged("IsFolderBorderVisible");
                NotifyPropertyChanged("IsArtistBorderVisible");
                NotifyPropertyChanged("IsArtistAlbumBorderVisible");
                NotifyPropertyChanged("IsAlbumBorderVisible");
                NotifyPropertyChanged("IsGenreBorderVisible");
                NotifyPropertyChanged("IsPlaylistBorderVisible");
            }
        }
        /// <summary>
        /// The folder test narrowed to a shared folder whose LibType is ArtistMusic; the album,
        /// artist-album, genre and playlist variants below differ only in the LibType they require.
        /// </summary>
        public bool IsArtistBorderVisible
        {
            get
            {
                bool isshared = false;
                if (DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder != null)
                {
                    if (DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder.MediaItem != null)
                    {
                        if (mediaId == DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder.MediaItem.MediaId && DMR.instance.SharingStatus.Sharing &&
                            DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder.LibType == MediaLibraryBase.LibType.ArtistMusic)
                        {
                            DMR.instance.SharingStatus.AddVisibleFolderBorder(this);
                            isshared = true;
                        }
                    }
                }
                return isshared;
            }
        }
        public bool IsAlbumBorderVisible
        {
            get
            {
                bool isshared = false;
                if (DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder != null)
                {
                    if (DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder.MediaItem != null)
                    {
                        if (mediaId == DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder.MediaItem.MediaId && DMR.instance.SharingStatus.Sharing &&
                            DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder.LibType == MediaLibraryBase.LibType.AlbumMusic)
                        {
                            DMR.instance.SharingStatus.AddVisibleFolderBorder(this);
                            // The border is registered whatever the playlist index, but the
                            // property reports true only when the shared item's PlaylistIndex is
                            // negative (the default -1); an index of 0 or more leaves it false.
                            if (DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder.MediaItem.PlaylistIndex < 0)
                            {
                                isshared = true;
                            }
                        }
                    }
                }
                return isshared;
            }
        }
        public bool IsArtistAlbumBorderVisible
        {
            get
            {
                bool isshared = false;
                if (DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder != null)
                {
                    if (DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder.MediaItem != null)
                    {
                        if (mediaId == DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder.MediaItem.MediaId && DMR.instance.SharingStatus.Sharing &&
                            DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder.LibType == MediaLibraryBase.LibType.ArtistAlbumMusic)
                        {
                            DMR.instance.SharingStatus.AddVisibleFolderBorder(this);
                            isshared = true;
                        }
                    }
                }
                return isshared;
            }
        }
        public bool IsGenreBorderVisible
        {
            get
            {
                bool isshared = false;
                if (DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder != null)
                {
                    if (DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder.MediaItem != null)
                    {
                        if (mediaId == DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder.MediaItem.MediaId && DMR.instance.SharingStatus.Sharing &&
                            DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder.LibType == MediaLibraryBase.LibType.GenreMusic)
                        {
                            DMR.instance.SharingStatus.AddVisibleFolderBorder(this);
                            isshared = true;
                        }
                    }
                }
                return isshared;
            }
        }
        public bool IsPlaylistBorderVisible
        {
            get
            {
                bool isshared = false;
                if (DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder != null)
                {
                    if (DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder.MediaItem != null)
                    {
                        if (mediaId == DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder.MediaItem.MediaId && DMR.instance.SharingStatus.Sharing &&
                            DMR.instance.SharingStatus.LastSuccessfullySharedMediaFolder.LibType == MediaLibraryBase.LibType.MusicPlaylists)
                        {
                            DMR.instance.SharingStatus.AddVisibleFolderBorder(this);
                            isshared = true;
                        }
                    }
                }
                return isshared;
            }
        }
        /// <summary>
        /// Plain storage with no change notification; the album border test reads it from the
        /// shared item.
        /// </summary>
        public int PlaylistIndex
        {
            get { return playlistindex; }
            set { playlistindex = value;}
        }
        /// <summary>
        /// When the stored flag is false, the getter scans AppUtils.SlideShowMediaIds for an entry
        /// with this id. A match sets the flag to true, and it stays true until the setter changes
        /// it.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                if ((isSelected == false) && (AppUtils.SlideShowMediaIds != null))
                {
                    for (int i = 0; i < AppUtils.SlideShowMediaIds.Count; i++)
                    {
                        if (AppUtils.SlideShowMediaIds[i].mediaId == mediaId)
                        {
                            isSelected = true;
                        }
                    }
                }

                return isSelected;
            }
            set
            {
                isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        public double AspectRatio
        {
            get { return aspectRatio; }
            set { aspectRatio = value; }
        }

        public int RotationAngle
        {
            get { return rotationAngle; }
            set { rotationAngle = value; }
        }

        /// <summary>
        /// When already on the dispatcher thread it raises the event directly. Otherwise it posts
        /// the event without waiting and checks for subscribers again inside the posted call, since
        /// they may have detached before it runs.
        /// </summary>
        public void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                if (Deployment.Current.Dispatcher.CheckAccess())
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                }
                else
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        if (PropertyChanged != null)
                        {
                            PropertyChanged(this, new PropertyChangedEventArgs(info));
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Builds a new Normal-size ImageItem. A readable stream is rewound and passed in.
        /// Otherwise no bytes are passed, so the ImageItem constructor starts a server load for any
        /// mediaId above 0, undefinedMediaId included.
        /// </summary>
        public virtual ImageItem LargeImage
        {
            get
            {
                ImageItem largeImage;
                if (imageStream != null && imageStream.CanRead)
                {
                    imageStream.Position = 0;
                    largeImage = new ImageItem(mediaId, MediaSharing.ArtSize.Normal, false, rotationAngle, aspectRatio, imageStream);
                }
                else
                {
                    // A stream that can no longer be read is dropped, so later reads go straight
                    // to the server path.
                    imageStream = null;
                    largeImage = new ImageItem(mediaId, MediaSharing.ArtSize.Normal, false, rotationAngle, aspectRatio, (byte[])null);
                }
                return largeImage;
            }
        }

        public virtual bool ShowPlayIcon { get; set; }

        public virtual bool IsNewSharing { get; set; }

        /// <summary>
        /// Compares exact runtime types, not inheritance; any type not listed in these checks
        /// reaches the NotImplementedException.
        /// </summary>
        public ClassType Class
        {
            get
            {
                Type type = GetType();
                if (type == typeof(ImageItem) || type == typeof(XnaImageItem))
                {
                    return ClassType.Image;
                }
                if (type == typeof(VideoItem))
                {
                    return ClassType.Video;
                }
                if (type == typeof(ExternalImage))
                {
                    return ClassType.ExternalImage;
                }
                if (type == typeof(MusicItem) || type == typeof(XnaMusicItem))
                {
                    return ClassType.Music;
                }
                throw new NotImplementedException("Don't know how to determine type for media type " + type);
            }
        }

        /// <summary>
        /// Plain access with no rewinding and no notification; LargeImage is where the stream is
        /// rewound.
        /// </summary>
        public Stream ImageStream
        {
            get { return imageStream; }
            set { imageStream = value; }
        }

        protected object data { get; set; }
    }
}
