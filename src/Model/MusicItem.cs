/*
 * Holds one music entry's display metadata, keyed by its media id. A music library fills it
 * through the property setters. Alternatively, the item fetches its own title, artist, album and
 * length from the media COM bridge with GetMyMetaInfo. The copy constructor duplicates every
 * metadata field and shares the source's thumbnail reference.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using MediaSharing;
using DlnaApplication.Utils;
using System.Runtime.InteropServices;

namespace DlnaApplication.Model
{
    public class MusicItem : MediaShareMediaItem
    {
		/// <summary>
		/// These four start at null or zero, unlike the string fields declared further down, which
		/// start as empty strings.
		/// </summary>
		private string title;
		private uint length;
		private long publishdate;
		private uint songcount;


        public string Title
        {
            get { return title; }
            set { title = value; }
        }
        public string Artist
        {
            get { return artist; }
            set { artist = value; }
        }
        public string Album
        {
            get { return album; }
            set { album = value; }
        }
        public string Genre
        {
            get { return genre; }
            set { genre = value; }
        }
        public uint Length
        {
            get { return length; }
            set { length = value; }
        }
        public long PublishDate
        {
            get { return publishdate; }
            set { publishdate = value; }
        }
        public string Key
        {
            get { return key; }
            set { key = value; }
        }
        public string Playlist
        {
            get { return playlist; }
            set { playlist = value; }
        }
        public uint SongCount
        {
            get { return songcount; }
            set { songcount = value; }
        }
        public override bool ShowPlayIcon
        {
            get { return true; }
            // The setter discards its value, so the item always reports a play icon.
            set { }
        }
        public override ImageItem LargeImage
        {
            get
            {
                ImageItem li = base.LargeImage;
                object source = li.Source; // ensures thumbnail generation when needed
                return li;
            }
        }

		private string artist = "";
		private string album = "";
		private string genre = "";
		private string key = "";
		private string playlist = "";


        public MusicItem(uint MediaId) : base(MediaId)
        {
        }
        /// <summary>
        /// thumbnail is copied as a reference, so both items point at the same ImageItem.
        /// </summary>
        public MusicItem(MusicItem inVal)// Copy constructor
            : base(inVal.mediaId)
        {
            this.album = inVal.album;
            this.artist = inVal.artist;
            this.aspectRatio = inVal.aspectRatio;
            this.genre = inVal.genre;
            this.length = inVal.length;
            this.publishdate = inVal.publishdate;
            this.rotationAngle = inVal.rotationAngle;
            this.title = inVal.title;
            this.key = inVal.key;
            this.playlist = inVal.playlist;
            this.songcount = inVal.songcount;
            this.thumbnail = inVal.thumbnail;
        }
        /// <summary>
        /// A null thumbnail gives media id 0. Otherwise the id comes from the thumbnail and is set
        /// twice: once through the base constructor and again below.
        /// </summary>
        public MusicItem(ImageItem thumbnail) : base(thumbnail != null ? thumbnail.MediaId : 0)
        {
            if (thumbnail != null)
            {
                mediaId = thumbnail.MediaId;
            }
            else
            {
                mediaId = 0;
            }
            this.thumbnail = thumbnail;
        }

        public override void LoadThumbnail() //no need for this method because the sql data contains the info
        {
            throw new NotImplementedException();
        }
        public override MediaExtendedType MediaType
        {
            get { return MediaExtendedType.Music; }
        }
        public void GetMyMetaInfo()
        {
            // Wraps the item's own id in a one-element array, so the same converter and COM query
            // used for whole libraries can be reused with a count of 1.
            uint[] tmpMediaId = new uint[] { mediaId };
            string myMediaIdString = MediaComConverters.UInt32ArrayToString(tmpMediaId);
            try
            {
                string outTitle;
                string outAlbum;
                string outArtist;
                string outMusicLength;
                MediaComBridge.mediaShareInterface.GetZMusicSongs(myMediaIdString, tmpMediaId.Length, out outTitle, out outAlbum, out outArtist, out outMusicLength);
                // Each result list has one entry, read at index 0. A COMException from the query
                // leaves all four fields unchanged. Publish date, genre, key, playlist and song
                // count are never touched here.
                title = MediaComConverters.CleanNames(outTitle)[0];
                artist = MediaComConverters.CleanNames(outArtist)[0];
                album = MediaComConverters.CleanNames(outAlbum)[0];
                length = MediaComConverters.StringToArrayUInt32(outMusicLength)[0];
            }
            catch (COMException) { }
        }
    }
}
