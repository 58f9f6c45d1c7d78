/*
 * Backs a music page that lists an album, genre or playlist. initAlbum loads the shared music
 * library from AppUtils and fills the page's list boxes according to the type. Picking a song
 * either reopens now playing, if that song is already being shared, or sets the song as current
 * media and moves to the playlist. Every library override returns the same loaded library.
 * CleanReferences and Dispose release that library.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DlnaApplication.Model;
using DlnaApplication.Utils;
using System.Security.Cryptography;
using Microsoft.Xna.Framework.Media;
using  Microsoft.Xna.Framework;
namespace DlnaApplication.ViewModel.Classes
{
    public class MusicAlbumViewModel : MusicListViewModel, IDisposable
    {
        /// <summary>
        /// Null until initAlbum runs, and SongSelected, playAlbum and the overrides all read it
        /// afterwards.
        /// </summary>
        private XnaMusicLibrary songs;

        private bool sharing;
        public bool Sharing
        {
            get
            {
                return this.sharing;
            }
        }

        private bool waiting = false;
        public bool Waiting
        {
            get
            {
                return waiting;
            }
            set
            {
                // The value is stored at once, but the change notification is posted to the
                // dispatcher and sent only when HasPropertyChanged is true.
                waiting = value;
                if (HasPropertyChanged())
                {
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        SendPropertyChangedEvent("Waiting");
                    });
                }
            }
        }

        /// <summary>
        /// Parsed from the index argument of initAlbum with Convert.ToInt32: null gives 0, and
        /// non-numeric text throws a FormatException.
        /// </summary>
        private int SelectedPlIndex { get; set; }

        private MusicAlbumPage MusicPage
        {
            get
            {
                return (MusicAlbumPage)ParentPage;
            }
        }

        public MusicAlbumViewModel(Page parentPage)
            : base(parentPage)
        {
            AutoAdvanceAfterQS = true;
        }

        /// <summary>
        /// The library is cleared and deinitialized before the base cleanup runs.
        /// </summary>
        public override void CleanReferences()
        {
            if (songs != null)
            {
                songs.Clear();
                songs.DeInitializeLibraryCollection();
            }
            base.CleanReferences();
        }

        internal void initAlbum(string type,string title, string index)
        {
            songs = (XnaMusicLibrary)AppUtils.GetAppMusic2Data();
            SelectedPlIndex = Convert.ToInt32(index);
            // Type matching is case-sensitive. An unknown type loads the library and index but
            // leaves the page untouched.
            if (type.Equals("Album"))
            {
                MusicListViewModel.SortSongsAlbumly(songs);

                // The query yields only the item at position 0 after sorting. For example, a
                // sorted list [A, B, C] puts just A in ArtistListBox.
                MusicPage.ArtistListBox.ItemsSource = from XnaMusicItem s0 in songs where songs.IndexOf(s0) == 0 select s0;
                MusicPage.SongsListBox.ItemsSource = songs;
                MusicPage.Lists.Visibility = Visibility.Collapsed;
                MusicPage.Albums.Visibility = Visibility.Visible;
                MusicPage.ListListBox.ItemsSource = null;
            }
            else if (type.Equals("Genre"))
            {
                // Genre and Playlist differ only in the title resource, and both bind the library
                // to ListListBox and clear the album lists.
                MusicPage.ApplicationTitle.Text = L10n.AppResources.NwwpDLNAMusicGenreTitlePivotText;
                MusicPage.PageTitle.Text = title;
                MusicPage.Lists.Visibility = Visibility.Visible;
                MusicPage.Albums.Visibility = Visibility.Collapsed;
                MusicPage.ListListBox.ItemsSource = songs;
                MusicPage.SongsListBox.ItemsSource = null;
                MusicPage.ArtistListBox.ItemsSource = null;
            }
            else if (type.Equals("Playlist"))
            {
                MusicPage.ApplicationTitle.Text = L10n.AppResources.NwwpDLNAMusicPlaylistTitlePivotText;
                MusicPage.PageTitle.Text = title;
                MusicPage.Lists.Visibility = Visibility.Visible;
                MusicPage.Albums.Visibility = Visibility.Collapsed;
                MusicPage.ListListBox.ItemsSource = songs;
                MusicPage.SongsListBox.ItemsSource = null;
                MusicPage.ArtistListBox.ItemsSource = null;
            }
        }

        public void SongSelected(XnaMusicItem music)
        {
            // Items with MediaId 0 are ignored. Otherwise every song is stamped with the selected
            // playlist index before playback starts.
            if (music.MediaId != 0)
            {
                foreach (XnaMusicItem m in songs)
                {
                    m.PlaylistIndex = SelectedPlIndex;
                }
                playAlbum(music);
            }
        }

        public void playAlbum(XnaMusicItem music)
        {
            // If sharing is active and the last shared item has the same MediaId, the now-playing
            // view opens instead of restarting.
            if (mydmr.SharingStatus.LastSuccessfullyShared != null && mydmr.SharingStatus.Sharing && mydmr.SharingStatus.LastSuccessfullyShared.MediaId == music.MediaId)
            {
                LaunchNowPlaying();
            }
            else
            {
                int startIndex = 0; 
                // This local shadows the songs field. The scan below uses a fresh library from
                // AppUtils, while this.songs is used further down.
                XnaMusicLibrary songs = (XnaMusicLibrary)AppUtils.GetAppMusic2Data();
                while (startIndex < songs.Count && songs[startIndex].MediaId == 0)
                {
                    startIndex++;
                }
                // For example, a library whose items all have MediaId 0 ends with startIndex equal
                // to Count, and nothing is played.
                if (startIndex == songs.Count)
                {
                    return;
                }
                this.songs.CurrentMedia = music.MediaId;
                this.songs.SelectedItem = music;
                mydmr.Playlist.UseXnaLib = true;
                TransitionToPlaylistOrShowNotConnected2(typeof(XnaMusicLibrary));
            }
        }

        /// <summary>
        /// Both library accessors return the same loaded library, whatever type is requested.
        /// </summary>
        protected override MediaLibraryBase ActiveMediaLibrary()
        {
            return this.songs;
        }

        protected override MediaLibraryBase MediaLibrary(MediaLibraryBase.LibType type)
        {
            return this.songs;
        }

        protected override MediaLibraryBase.LibType ActiveMediaLibraryType()
        {
             return MediaLibraryBase.LibType.Music;
        }

        /// <summary>
        /// Hides the highlight on the last shared item, and the folder border of the last shared
        /// folder's item, when each exists.
        /// </summary>
        protected override void DeHighlightCurrentSharedItem()
        {
            MediaItemBase currentSharedItem = GetLastSharedItem(mydmr.SharingStatus.LastSuccessfullyShared);
            if (currentSharedItem != null)
            {
                currentSharedItem.IsBorderVisible = false;
            }
            if (mydmr.SharingStatus.LastSuccessfullySharedMediaFolder != null && mydmr.SharingStatus.LastSuccessfullySharedMediaFolder.MediaItem != null)
            {
                mydmr.SharingStatus.LastSuccessfullySharedMediaFolder.MediaItem.IsFolderBorderVisible = false;
            }
        }

        /// <summary>
        /// The argument is ignored, and the result always comes from the sharing status.
        /// </summary>
        protected override MediaItemBase GetLastSharedItem(MediaItemBase lastSharedItem)
        {
            return mydmr.SharingStatus.LastSuccessfullyShared;
        }

        #region IDisposable Members

        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            // Dispose(true) disposes the library held in songs.
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue 
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the 
        // runtime from inside the finalizer and you should not reference 
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool disposing)
        {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    songs.Dispose();
                }
            }
        #endregion
    }
}
