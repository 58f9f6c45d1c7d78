/*
 * Keeps recently shared media items in a local LINQ to SQL database and turns stored rows back
 * into displayable items and libraries. DatabaseMediaItem maps its columns onto fields it holds or
 * inherits from the media item base, and FactoryCreate picks an image, video or music item from
 * the stored class. MediaLibraryFactory builds an image or video library for a class, optionally
 * positioned at one media id. RecentItemDatabase opens the database file in isolated storage and
 * creates it when it does not exist yet.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MediaSharing;

namespace DlnaApplication.Model
{
    [Table]
    public class DatabaseMediaItem : MediaShareMediaItem
    {
        uint ordinalId;
        uint mediaLength = 0;
        byte[] savedImage;

        MediaItemBase.ClassType mediaClass = MediaItemBase.ClassType.NotSpecified;

        /// <summary>
        /// The parameterless form starts with media id 0; LINQ to SQL needs such a constructor to
        /// materialize rows and then fills every column through the property setters.
        /// </summary>
        public DatabaseMediaItem() : base(0)
        {
        }

        public DatabaseMediaItem(uint mediaId)
            : base(mediaId)
        {
        }

        /// <summary>
        /// The class given here decides later which item type FactoryCreate builds and which
        /// library FactoryCreateLibrary asks for.
        /// </summary>
        public DatabaseMediaItem(MediaItemBase.ClassType mediaClass, uint mediaId)
            : base(mediaId)
        {
            this.mediaClass = mediaClass;
        }
        
        /// <summary>
        /// The database generates this identity key; AutoSync.OnInsert writes the generated value
        /// back into the object after an insert, so a new item reads 0 until it has been submitted.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
        public uint OrdinalId
        {
            get
            {
                return ordinalId;
            }
            set
            {
                ordinalId = value;
            }
        }

        /// <summary>
        /// Stored so FactoryCreate can rebuild the right item type; a row left at NotSpecified
        /// cannot be turned back into an item.
        /// </summary>
        [Column(CanBeNull = false)]
        public MediaItemBase.ClassType Class
        {
            get
            {
                return mediaClass;
            }
            set
            {
                mediaClass = value;
            }
        }

        /// <summary>
        /// Reads and writes the base class field directly, so a loaded row carries the same id the
        /// item was shared with.
        /// </summary>
        [Column(CanBeNull = false)]
        public uint MediaId
        {
            get
            {
                return this.mediaId;
            }
            set
            {
                this.mediaId = value;
            }
        }

        [Column(CanBeNull=false)]
        public uint MediaLength
        {
            get
            {
                return this.mediaLength;
            }
            set
            {
                this.mediaLength = value;
            }
        }

        [Column(CanBeNull=false)]
        public double AspectRatio
        {
            get
            {
                return this.aspectRatio;
            }
            set
            {
                this.aspectRatio = value;
            }
        }

        [Column(CanBeNull = false)]
        public int RotationAngle
        {
            get
            {
                return this.rotationAngle;
            }
            set
            {
                this.rotationAngle = value;
            }
        }
        
        /// <summary>
        /// The only nullable column; UpdateCheck.Never keeps this large blob out of the concurrency
        /// comparison when a changed row is written back.
        /// </summary>
        [Column(CanBeNull = true, DbType = "image", UpdateCheck = UpdateCheck.Never)]
        public byte[] SavedImage
        {
            get
            {
                return this.savedImage;
            }
            set
            {
                this.savedImage = value;
            }
        }

        /// <summary>
        /// Reading throws for stored rows; their picture data reaches the screen only through items
        /// built by FactoryCreate, while setting still goes to the base.
        /// </summary>
        public override ImageItem Thumbnail
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                base.Thumbnail = value;
            }
        }

        /// <summary>
        /// For example, FactoryCreate(true) on a Video row returns a VideoItem wrapping an
        /// ImageItem with Normal art, rotation, aspect ratio and saved image, with the play icon
        /// shown.
        /// </summary>
        public MediaShareMediaItem FactoryCreate(bool useLargeImage = false)
        {
            MediaShareMediaItem item = null;

            ArtSize albumArt = ArtSize.Thumbnail;
            if (useLargeImage)
            {
                albumArt = ArtSize.Normal;
            }

            switch (mediaClass)
            {
                case MediaItemBase.ClassType.Image:
                case MediaItemBase.ClassType.ExternalImage:
                    item = new ImageItem(this.MediaId, albumArt, false, this.rotationAngle, this.aspectRatio, this.savedImage);
                    item.ShowPlayIcon = false;
                    break;
                case MediaItemBase.ClassType.Video:
                    item = new VideoItem(new ImageItem(this.MediaId, albumArt, false, this.rotationAngle, this.aspectRatio, this.savedImage));
                    item.ShowPlayIcon = true;
                    break;
                case MediaItemBase.ClassType.Music:
                    // Music items get only the id and art size; stored rotation, aspect ratio and
                    // image bytes are not passed on.
                    item = new MusicItem(new ImageItem(this.MediaId, albumArt, false));
                    item.ShowPlayIcon = true;
                    break;
                default:
                    // Reached for NotSpecified, the field's default, and for any other class not
                    // listed above.
                    throw new NotSupportedException("Don't know how to create media item for media class " + mediaClass);
            }

            return item;
        }

        public MediaShareMediaLibrary FactoryCreateLibrary()
        {
			// Only Image and Video rows succeed here; ExternalImage and Music rows make the
			// factory throw.
			return MediaLibraryFactory.CreateLibraryByClass(this.Class);
        }

        public static MediaShareMediaLibrary FactoryCreateMixedMediaLibrary()
        {
            return new MixedMediaLibrary();
        }

        public override void LoadThumbnail()
        {
            throw new NotSupportedException();
        }
    }

    public class MediaLibraryFactory
    {
        public static MediaShareMediaLibrary CreateLibraryByClass(MediaItemBase.ClassType classOfItem)
        {
            MediaShareMediaLibrary library = null;

            switch (classOfItem)
            {
                case MediaItemBase.ClassType.Image:
                    library = new ImageLibrary();
                    break;
                case MediaItemBase.ClassType.Video:
                    library = new VideoLibraryFast();
                    break;
                default:
                    throw new NotSupportedException("Don't know how to create library for media class " + classOfItem);
            }

            return library;
        }

        public static MediaShareMediaLibrary CreateLibraryByClassAndMediaId(MediaItemBase.ClassType classOfItem, uint MediaId)
        {
            MediaShareMediaLibrary library = null;

            switch (classOfItem)
            {
                case MediaItemBase.ClassType.Image:
                    // The media id goes into the library constructor; video libraries are built
                    // over VideoType.All with that id.
                    library = new ImageLibrary(MediaId, null);
                    break;
                case MediaItemBase.ClassType.Video:
                    library = new VideoLibraryFast(VideoType.All, MediaId);
                    break;
                default:
                    throw new NotSupportedException("Don't know how to create library with a media id for media class " + classOfItem);
            }

            return library;
        }
    }

    public class RecentItemDatabase : DataContext
    {
        /// <summary>
        /// The isostore prefix places the file in the application's isolated storage rather than an
        /// arbitrary path.
        /// </summary>
        private const string connectionString = "isostore:/RecentItems.sdf";

        public Table<DatabaseMediaItem> recentItemsList;

        public RecentItemDatabase() : base(connectionString)
        {
           // Creation happens only when the file is absent, so later constructions reuse the
           // existing table and its rows.
           if (!DatabaseExists())
            {
                CreateDatabase();
            }
        }
    }

}
