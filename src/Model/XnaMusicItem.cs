/*
 * Wraps an XNA Song as a MusicItem for binding. The Song is kept in the base data field, and
 * title, album, artist and length come from it unless an override has been set. GetKey recomputes
 * the grouping Key for album, artist or genre lists.
 */
using Microsoft.Xna.Framework.Media;
using System.Windows.Media;
using DlnaApplication.Utils;
using System.Windows.Media.Imaging;
using Microsoft.Phone.BackgroundAudio;

namespace DlnaApplication.Model
{
    public class XnaMusicItem : MusicItem
    {
        #region Fields
        /// <summary>
        /// Overrides for the Song's values; null, or 0 for length, means the value is read from the
        /// Song.
        /// </summary>
        private string title;
        private string album;
        private string artist;
        private uint length = 0; 
        #endregion

        #region Property
        public Song music
        {
            get { return data as Song; }
            set { data = value; }
        }
        public string Title
        {
            get 
            {
                return (title != null) ? title : music.Name.ToString();
            }
            set
            {
                title = value;
            }
        }

        public override bool ShowPlayIcon
        {
            get { return true; }
        }

        public string Album
        {
            get 
            {
                return (album != null) ? album : music.Album.Name;
            }
            set
            {
                album = value;
            }
        }
        public string Artist
        {
            get 
            {
                return (artist != null) ? artist : music.Artist.Name;
            }
            set
            {
                artist = value;
            }
        }
        public string Genre
        {
            get { return music.Genre.Name; }
        }
        public uint Length
        {
            get
            {
                // Song duration in milliseconds, truncated to uint; e.g. 3 min 25.5 s gives
                // 205500.
                return (length != 0) ? length : (uint)music.Duration.TotalMilliseconds;
            }
            set
            {
                length = value;
            }
        }

        /// <summary>
        /// Builds a new BitmapImage on every read: from the album's thumbnail stream when the album
        /// has art, otherwise from DummyMedia.DummyUri, which is also used when no Song is set.
        /// </summary>
        public ImageSource AlbumArtThumbnail
        {
            get
            {
                BitmapImage img = new BitmapImage();
                
                if (music != null && music.Album.HasArt)
                {
                    img.SetSource(music.Album.GetThumbnail());
                }
                else
                {
                    img.UriSource = DummyMedia.DummyUri;
                }
                return img;
            } 
        }

        #endregion


        public XnaMusicItem()
            : base(0)
        { }

        public XnaMusicItem(uint MediaId) : base (MediaId)
        { }

        /// <summary>
        /// Copies only the media id and the wrapped Song; the title, album, artist and length
        /// overrides and Key are not carried over.
        /// </summary>
        public XnaMusicItem(XnaMusicItem inVal)
            : base(inVal.mediaId)
        {
            data = inVal.data;
        }

        /// <summary>
        /// Key starts as the song name's string key, which suits plain song lists.
        /// </summary>
        public XnaMusicItem(Song song )
            : base(0)
        {
            MediaId = 0;
            music = song;
            Key = MediaComConverters.GetStringKey(song.Name);
        }


        #region Key Inference for Grouping 
        /// <summary>
        /// Stores and returns the key for the chosen grouping. Artist grouping uses the album's
        /// artist, not the song's; any other type leaves Key as it was.
        /// </summary>
        public string GetKey(MediaLibraryBase.LibType key)
        {
            switch (key)
            {
                case MediaLibraryBase.LibType.AlbumMusic:
                    Key = MediaComConverters.GetStringKey(music.Album.Name);
                    break;
                case MediaLibraryBase.LibType.ArtistMusic:
                    Key = MediaComConverters.GetStringKey(music.Album.Artist.Name);
                    break;
                case MediaLibraryBase.LibType.GenreMusic:
                    Key = MediaComConverters.GetStringKey(music.Genre.Name);
                    break;
            }
            return Key;
            
        }
        #endregion

        public override MediaExtendedType MediaType
        {
            get { return MediaExtendedType.Music; }
        }
    }
}
