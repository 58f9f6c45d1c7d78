// Stand-in for XNA's Picture, PictureAlbum, PictureCollection and PictureAlbumCollection
// (Microsoft.Xna.Framework.Media) over the phone folder's picture albums and their image files.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using MetadataExtractor.Formats.Jpeg;
using PhoneStandIn;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Picture
    {
        private readonly PhoneFolder phone;
        private int width = -1;
        private int height = -1;

        internal Picture(PhoneFolder phone, PictureInfo info)
        {
            this.phone = phone;
            Info = info;
        }

        internal PictureInfo Info { get; private set; }

        public string Name
        {
            get { return Info.Name; }
        }

        public DateTime Date
        {
            get { return Info.Date; }
        }

        public int Width
        {
            get
            {
                ReadSize();
                return width;
            }
        }

        public int Height
        {
            get
            {
                ReadSize();
                return height;
            }
        }

        /// <summary>A new stream over the image file (empty when the file is missing).</summary>
        public Stream GetImage()
        {
            byte[] bytes = phone.ReadFile(Info.File);
            return new MemoryStream(bytes ?? new byte[0]);
        }

        /// <summary>The phone would give a small copy; the stand-in gives the image file itself.</summary>
        public Stream GetThumbnail()
        {
            return GetImage();
        }

        /// <summary>Width and height from the JPEG header; 0 when there is no readable image.</summary>
        private void ReadSize()
        {
            lock (this)
            {
                if (width >= 0)
                {
                    return;
                }
                width = height = 0;
                try
                {
                    using (Stream stream = GetImage())
                    {
                        // Only a JPEG header is looked for, so a picture in another format, such
                        // as PNG, reads as 0 by 0. XNA reports the picture's real size.
                        JpegDirectory jpeg = JpegMetadataReader.ReadMetadata(stream).OfType<JpegDirectory>().FirstOrDefault();
                        if (jpeg != null)
                        {
                            width = jpeg.GetImageWidth();
                            height = jpeg.GetImageHeight();
                        }
                    }
                }
                catch (Exception)
                {
                    width = height = 0;
                }
            }
        }
    }

    public sealed class PictureAlbum
    {
        private readonly PhoneFolder phone;
        private readonly List<AlbumInfo> albumInfos;
        private readonly List<PictureInfo> pictureInfos;
        private PictureAlbumCollection albums;
        private PictureCollection pictures;

        internal PictureAlbum(PhoneFolder phone, string name, PictureAlbum parent, List<AlbumInfo> albumInfos, List<PictureInfo> pictureInfos)
        {
            this.phone = phone;
            this.albumInfos = albumInfos;
            this.pictureInfos = pictureInfos;
            Name = name;
            Parent = parent;
        }

        public string Name { get; private set; }

        /// <summary>The album that holds this one; null for the root album.</summary>
        public PictureAlbum Parent { get; private set; }

        public PictureAlbumCollection Albums
        {
            get
            {
                lock (this)
                {
                    if (albums == null)
                    {
                        List<PictureAlbum> list = new List<PictureAlbum>();
                        foreach (AlbumInfo info in albumInfos)
                        {
                            list.Add(new PictureAlbum(phone, info.Name, this, new List<AlbumInfo>(), info.Pictures));
                        }
                        albums = new PictureAlbumCollection(list);
                    }
                    return albums;
                }
            }
        }

        public PictureCollection Pictures
        {
            get
            {
                lock (this)
                {
                    if (pictures == null)
                    {
                        pictures = new PictureCollection(pictureInfos.Select(p => new Picture(phone, p)).ToList());
                    }
                    return pictures;
                }
            }
        }
    }

    public sealed class PictureCollection : ReadOnlyCollection<Picture>
    {
        internal PictureCollection(IList<Picture> pictures) : base(pictures)
        {
        }
    }

    public sealed class PictureAlbumCollection : ReadOnlyCollection<PictureAlbum>
    {
        internal PictureAlbumCollection(IList<PictureAlbum> albums) : base(albums)
        {
        }
    }
}
