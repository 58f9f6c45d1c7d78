using System;
using Microsoft.Xna.Framework.Media;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Resources;

namespace DlnaApplication.Model
{
    /// <summary>
    /// Facade for a Photo class provided by MediaLibrary (Microsoft.Xna.Framework.Media)
    /// </summary>
    public class ExternalImage : MediaShareMediaItem
    {
        /// <summary>
        /// Set only when a bitmap was decoded; stays null when loading failed, and LargeImage and
        /// Thumbnail are then null too.
        /// </summary>
        private BitmapImage bitmap;
        /// <summary>
        /// Raw encoded image bytes kept for ToString and ByteLength; null when nothing was read.
        /// </summary>
        private byte[] bytes;
        private ImageItem imageItem;

        /// <summary>
        /// Constructor which takes the Xna token in order to access the image
        /// </summary>
        /// <param name="xnaToken">Xna token to access the image</param>
        public ExternalImage(string xnaToken) : base(UInt32.MaxValue)
        {
            ExternalId = xnaToken;
            CreateBitmap(xnaToken);
            // CreateImageItem reads Bitmap's pixel size, so it runs only after a successful
            // decode.
            if (Bitmap != null)
            {
                CreateImageItem();
            }
        }

        /// <summary>
        /// Constructor which takes uri to get the resource stream
        /// </summary>
        /// <param name="uri">uri where the stream is</param>
        public ExternalImage(Uri uri) : base(UInt32.MaxValue)
        {
            StreamResourceInfo streamInfo = Application.GetResourceStream(uri);
            if (streamInfo != null && streamInfo.Stream != null)
            {
                bytes = new byte[streamInfo.Stream.Length];
                streamInfo.Stream.Read(bytes, 0, bytes.Length);
                // Read left the stream at its end, so rewind before SetSource decodes from it.
                streamInfo.Stream.Seek(0, SeekOrigin.Begin);

                bitmap = new BitmapImage();
                bitmap.SetSource(streamInfo.Stream);
                if (Bitmap != null)
                {
                    CreateImageItem();
                }
            }
        }

        /// <summary>
        /// Constructor which takes MediaItemBase as parameter to create the image
        /// </summary>
        /// <param name="item"></param>
        public ExternalImage(MediaItemBase item) : base(UInt32.MaxValue)
        {
            // For this source the external id is the decimal media id, not a token, so
            // FindIndex(string) matches it in that form.
            ExternalId = item.MediaId.ToString();
            CreateBitmap(item.ImageStream);
            if (Bitmap != null)
            {
                CreateImageItem();
            }
        }

        /// <summary>
        /// Xna token of the image
        /// </summary>
        public string ExternalId
        {
            get;
            set;
        }

        /// <summary>
        /// Bitmap for UI 
        /// </summary>
        public BitmapImage Bitmap
        {
            get 
            {
                return bitmap;
            }
        }

        /// <summary>
        /// Creates the bitmap for the UI using the Xna token.
        /// </summary>
        /// <param name="xnaToken">Xna token to access the image</param>
        private BitmapImage CreateBitmap(string xnaToken)
        {
            try
            {
                MediaLibrary lib = new MediaLibrary();
                Picture photo = lib.GetPictureFromToken(xnaToken);

                // Get image stream from the Picture class and store the image as bytes
                using (Stream image = photo.GetImage())
                {
                    bytes = new byte[image.Length];
                    // A short read leaves bitmap unset, so the image item is not built; bytes
                    // stays allocated.
                    if (image.Read(bytes, 0, (int)image.Length) == (int)image.Length)
                    {
                        // Rewind because Read advanced the position to the end.
                        image.Seek(0, SeekOrigin.Begin);

                        // Set bitmap source to the image stream.
                        bitmap = new BitmapImage();
                        bitmap.SetSource(image);
                    }
                }
            }
            catch (System.ArgumentException)
            {
            }
            catch (System.IO.IOException)
            {
            }
            catch (System.NotSupportedException)
            {
            }
            catch (System.ObjectDisposedException)
            {
            }
            return bitmap;
        }

        /// <summary>
        /// Stores the bytes of the image stream and creates the bitmap for the UI from it
        /// </summary>
        /// <param name="pictureStream"></param>
        /// <returns></returns>
        private BitmapImage CreateBitmap(Stream pictureStream)
        {
            try
            {
                bytes = new byte[pictureStream.Length];
                BinaryReader br = new BinaryReader(pictureStream);
                // The stream may arrive at any position, so rewind before copying the bytes and
                // again before decoding.
                pictureStream.Position = 0;
                bytes = br.ReadBytes((int)pictureStream.Length);
                pictureStream.Position = 0;
                bitmap = new BitmapImage();
                bitmap.SetSource(pictureStream);
            }
            catch (System.ArgumentException)
            {
            }
            catch (System.IO.IOException)
            {
            }
            catch (System.NotSupportedException)
            {
            }
            catch (System.ObjectDisposedException)
            {
            }
            return bitmap;
        }

        /// <summary>
        /// Returns image for the UI
        /// </summary>
        public override ImageItem LargeImage
        {
            get
            {
                return imageItem;
            }
        }

        /// <summary>
        /// Returns thumbnail for the UI.
        /// In this case the thumbnail IS the whole image
        /// </summary>
        public override ImageItem Thumbnail
        {
            get
            {
                return imageItem;
            }
        }

        /// <summary>
        /// The thumbnail is the whole image, made with the item: nothing to load.
        /// </summary>
        public override void LoadThumbnail()
        {
        }

        /// <summary>
        /// Creates the image which is displayed in the UI
        /// </summary>
        /// <returns></returns>
        private ImageItem CreateImageItem()
        {
            // Both LargeImage and Thumbnail return this one item, sized to the full bitmap.
            imageItem = new ImageItem(UInt32.MaxValue, MediaSharing.ArtSize.Thumbnail, false, 0, 0.0, (byte[])null);
            imageItem.Image.Source = Bitmap;
            imageItem.Width = Bitmap.PixelWidth;
            imageItem.Height = Bitmap.PixelHeight;

            return imageItem;
        }

        /// <summary>
        /// Packs the raw bytes two per char, little-endian. Bytes 0x41, 0x00, 0x42 give
        /// (char)0x0041 and then (char)0x42 for the odd trailing byte.
        /// </summary>
        public override string ToString()
        {
            byte[] photo = bytes;
            System.Text.StringBuilder rawData = new System.Text.StringBuilder();
            if (photo != null)
            {
                for (int i = 0, il = photo.Length / 2; i < il; i++)
                {
                    rawData.Append((char)((photo[2 * i + 1] << 8) + photo[2 * i]));
                }
                if (photo.Length % 2 != 0)
                {
                    rawData.Append((char)(photo[photo.Length - 1]));
                }
            }
            return rawData.ToString();
        }

        /// <summary>
        /// Returns 0 when no bytes were loaded.
        /// </summary>
        public UInt32 ByteLength()
        {
            UInt32 result = 0;
            if (bytes != null)
            {
                result = (UInt32)bytes.Length;
            }
            return result;
        }
    }
}
