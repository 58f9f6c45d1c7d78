/*
 * Backs an artists music page. initAlbum copies the app-wide XnaMusicLibrary into a private list,
 * keeping its selected item, and starts a BackgroundWorker. The worker builds an album-ordered
 * query and binds it and the full list to two list boxes on the UI thread; completion clears
 * Waiting. SongSelected and AlbumSelected refill the shared app library from the list box or the
 * private copy, set its selected and current media, and then move to the playlist or navigate to
 * the album page. CleanReferences and Dispose release the private copy, and CleanReferences also
 * detaches the worker handlers.
 */
using System;
using System.ComponentModel;
using System.Linq;
using DlnaApplication.Model;
using System.Windows.Controls;
using DlnaApplication.Utils;
using System.Windows;
using System.Windows.Threading;
using DlnaApplication.ViewModel.Interfaces;

namespace DlnaApplication.ViewModel.Classes
{
    public class MusicArtistsViewModel: MusicListViewModel, IDisposable
    {
        /// <summary>
        /// Private copy of the app music library, null until initAlbum first runs and reused on
        /// later calls.
        /// </summary>
        private XnaMusicLibrary allSongs;
        private bool sharing;

        /// <summary>
        /// Set false when the worker completes; nothing in this class sets it true.
        /// </summary>
        private bool waiting;

        /// <summary>
        /// Runs MusicLoaderStartRequest with no progress reporting or cancellation.
        /// </summary>
        private BackgroundWorker musicLoader;

        public bool Sharing
        {
            get
            {
                return sharing;
            }
        }


        public bool Waiting
        {
            get
            {
                return waiting;
            }
            set
            {
                this.waiting = value;

                // The change event is raised only when HasPropertyChanged returns true, and is
                // posted to the UI dispatcher so bound controls update on the UI thread whatever
                // thread runs the setter.
                if (this.HasPropertyChanged())
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() => this.SendPropertyChangedEvent("Waiting"));
                }
            }
        }

        public MusicArtistsViewModel(Page parentPage) : base(parentPage)
        {
            this.musicLoader = new BackgroundWorker();
            this.musicLoader.WorkerReportsProgress = false;
            this.musicLoader.WorkerSupportsCancellation = false;
            this.musicLoader.DoWork += this.MusicLoaderStartRequest;
            this.musicLoader.RunWorkerCompleted += this.MusicLoaderFinish;

            this.AutoAdvanceAfterQS = true;
        }

        private MusicArtistsPage MusicPage
        {
            get
            {
                // Throws InvalidCastException if the parent page is not a MusicArtistsPage.
                return (MusicArtistsPage)this.ParentPage;
            }
        }

        public override void CleanReferences()
        {
            if (this.allSongs != null)
            {
                this.allSongs.Clear();
                this.allSongs.DeInitializeLibraryCollection();
            }

            // Detaching both handlers stops the worker from holding references to this view model.
            this.musicLoader.DoWork -= this.MusicLoaderStartRequest;

            this.musicLoader.RunWorkerCompleted -= this.MusicLoaderFinish;

            base.CleanReferences();
        }

        internal void initAlbum()
        {
            if (this.allSongs == null)
            {
                this.allSongs = new XnaMusicLibrary();
            }

            // Clearing first keeps repeated calls from duplicating songs in the reused list.
            this.allSongs.Clear();

            XnaMusicLibrary fullLibrary = (XnaMusicLibrary)AppUtils.GetAppMusic2Data();
            foreach (MediaItemBase m in fullLibrary)
            {
                allSongs.Add(m);
            }

            allSongs.SelectedItem = fullLibrary.SelectedItem;

            // BackgroundWorker throws InvalidOperationException if this runs while a previous load
            // is still busy.
            musicLoader.RunWorkerAsync();
        }

        private void MusicLoaderStartRequest(object sender, DoWorkEventArgs ie)
        {
            // Nothing is bound unless the copied library carries a selected item.
            if (allSongs.SelectedItem != null && allSongs != null)
            {
                // The query is deferred: it runs when the list box enumerates it, over allSongs as
                // it is then, keeping songs for which NotExistYet with AlbumMusic returns true,
                // sorted by Album.
                var uniqueArtistAlbums =
                    from XnaMusicItem song in allSongs
                    where MusicListViewModel.NotExistYet(MediaLibraryBase.LibType.AlbumMusic, song, allSongs)
                    orderby song.Album
                    select song;
                 

                // ItemsSource must be set on the UI thread, so both assignments are posted to the
                // dispatcher.
                Deployment.Current.Dispatcher.BeginInvoke(new Action(
                    () => this.MusicPage.ArtistsAlbumsListBox.ItemsSource = uniqueArtistAlbums));

                Deployment.Current.Dispatcher.BeginInvoke(new Action(
                    () => this.MusicPage.ArtistsSongsListBox.ItemsSource = allSongs));

            }

        }

        private void MusicLoaderFinish(object sender, RunWorkerCompletedEventArgs e)
        {
            Waiting = false;
        }

        public void SongSelected(XnaMusicItem music, MediaLibraryBase.LibType type)
        {
            // Tapping the song that is already being shared opens the now-playing view instead of
            // rebuilding the playlist.
            if (mydmr.SharingStatus.LastSuccessfullyShared != null && mydmr.SharingStatus.Sharing && mydmr.SharingStatus.LastSuccessfullyShared.MediaId == music.MediaId)
            {
                LaunchNowPlaying();
                return;
            }

            XnaMusicLibrary library = (XnaMusicLibrary)AppUtils.GetAppMusic2Data();
            DMR.Instance().SharingStatus.LastOpenedMediaFolder = new MediaFolder(music, MediaLibraryBase.LibType.ArtistAlbumMusic);
            // The shared library is emptied before refilling, so any early return below leaves it
            // empty.
            library.Clear();


            if (type == MediaLibraryBase.LibType.Music)
            {
                // For plain songs, the whole list box is copied in display order.
                foreach (XnaMusicItem song in this.MusicPage.ArtistsSongsListBox.Items)
                {
                    library.Add(song);
                }

                // Looks for the first item with a nonzero MediaId; with IDs [0, 0, 7] index stops
                // at 2 and play continues, with [0, 0] or an empty list index equals Count and the
                // method returns without transitioning.
                var index = 0;
                while (index < library.Count && library[index].MediaId == 0)
                {
                    index += 1;
                }

                if (index == library.Count)
                {
                    return;
                }
                // The tapped song becomes current even when its own MediaId is 0.
                library.CurrentMedia = music.MediaId;
                library.SelectedItem = music;
            }
            else if (type == MediaLibraryBase.LibType.AlbumMusic)
            {
                // For albums, only list box songs whose Album matches the tapped item are copied.
                foreach (XnaMusicItem song in this.MusicPage.ArtistsSongsListBox.Items)
                {
                    if (song.Album == music.Album)
                    {
                        library.Add(song);
                    }
                }

                if (library.Count > 0)
                {
                    var index = 0;
                    while (index < library.Count && library[index].MediaId == 0)
                    {
                        index += 1;
                    }

                    if (index == library.Count)
                    {
                        return;
                    }

                    // After sorting, the first track rather than the tapped one becomes selected
                    // and current, so play starts at the top of the album.
                    MusicListViewModel.SortSongsAlbumly(library);
                    library.SelectedItem = (XnaMusicItem)library[0];
                    library.CurrentMedia = library.SelectedItem.MediaId;
                }
            }

            // Points the playlist at the XNA library just filled.
            mydmr.Playlist.UseXnaLib = true;

            this.TransitionToPlaylistOrShowNotConnected2(typeof(XnaMusicLibrary), false);
        }

        public void AlbumSelected(XnaMusicItem music)
        {
            // Unlike SongSelected, the songs come from allSongs, not from the list box.
            DMR.Instance().SharingStatus.LastOpenedMediaFolder = new MediaFolder(music, MediaLibraryBase.LibType.ArtistAlbumMusic);
            XnaMusicLibrary library = (XnaMusicLibrary)AppUtils.GetAppMusic2Data();

            library.Clear();

            foreach (XnaMusicItem song in this.allSongs)
            {
                if (music.Album == song.Album)
                {
                    library.Add(song);
                }
            }

            library.CurrentMedia = music.MediaId;
            library.SelectedItem = music;

            mydmr.Playlist.UseXnaLib = true;

            // The query string is fixed; the album page gets its songs through the shared library
            // filled above.
            this.MusicPage.NavigationService.Navigate(new System.Uri("/MusicAlbumPage.xaml?type=Album&Title=album&mediaID=0", UriKind.Relative));
        }

        protected override MediaLibraryBase ActiveMediaLibrary()
        {
            return this.allSongs;
        }

        /// <summary>
        /// Only the Music type maps to a library here; every other type gets null.
        /// </summary>
        protected override MediaLibraryBase MediaLibrary(MediaLibraryBase.LibType type)
        {
            if (type == MediaLibraryBase.LibType.Music)
            {
                return this.allSongs;
            }

            return null;
        }

        protected override MediaLibraryBase.LibType ActiveMediaLibraryType()
        {
            return MediaLibraryBase.LibType.Music;
        }

        /// <summary>
        /// Hides the border on the last shared item and the folder border on the last shared
        /// folder's item, when present.
        /// </summary>
        protected override void DeHighlightCurrentSharedItem()
        {
            MediaItemBase lastShared = this.GetLastSharedItem(mydmr.SharingStatus.LastSuccessfullyShared);
            if (lastShared != null)
            {
                lastShared.IsBorderVisible = false;
            }

            if (mydmr.SharingStatus.LastSuccessfullySharedMediaFolder != null && mydmr.SharingStatus.LastSuccessfullySharedMediaFolder.MediaItem != null)
            {
                mydmr.SharingStatus.LastSuccessfullySharedMediaFolder.MediaItem.IsFolderBorderVisible = false;
            }
        }

        protected override MediaItemBase GetLastSharedItem(MediaItemBase lastSharedItem)
        {
            // The argument is ignored; the result always comes from the sharing status.
            return mydmr.SharingStatus.LastSuccessfullyShared;
        }

        protected virtual void Dispose(bool disposing)
        {
            // allSongs is disposed only on the explicit Dispose path, not when disposing is false.
            if (disposing && this.allSongs != null)
            {
                this.allSongs.Dispose();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // No finalizer work remains once Dispose has run.
            GC.SuppressFinalize(this);
        }
    }
}
