/*
 * Backs the music pivot page: it loads the device's song library on a background worker, builds
 * alphabet-grouped song, artist and album lists plus a genre list and a playlist list, and binds
 * them to the page's list boxes through the UI dispatcher. The order is ModelLoad, then the
 * worker's DoWork creating xnamusicall, then either an immediate GroupAndBindSongs or one
 * triggered by the library's OnLoadState event, which finally clears Waiting. Every play or open
 * action refills the shared library returned by AppUtils.GetAppMusic2Data from xnamusicall, using
 * its SelectedItem as the filter key, before it starts playback or navigates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xna.Framework.Media;
using DlnaApplication.Utils;
using DlnaApplication.L10n;
using DlnaApplication.Model;

namespace DlnaApplication.ViewModel.Classes
{
    public class MusicPivotViewModel : MusicListViewModel, IDisposable
    {
        /// <summary>
        /// Shuffled copy used by Random_All_Play; fetched lazily through the same accessor the
        /// other actions use, then cleared and refilled on each shuffle.
        /// </summary>
        XnaMusicLibrary randomlib;
        /// <summary>
        /// Full song library, created on the worker thread; it is the source for every grouping and
        /// filter below and stays null until the worker has run.
        /// </summary>
        XnaMusicLibrary xnamusicall;
        bool sharing;

        BackgroundWorker musicLoader;
        /// <summary>
        /// Starts true and is only set to false at the end of GroupAndBindSongs.
        /// </summary>
        bool waiting = true;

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
                waiting = value;
                // The setter can run on a worker thread, so the change event is posted to the UI
                // dispatcher rather than raised directly.
                if (HasPropertyChanged())
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            SendPropertyChangedEvent("Waiting");
                        });
                }
            }
        }

        private MusicPivotPage MusicPage
        {
            get
            {
                // Throws InvalidCastException if the parent page is not a MusicPivotPage.
                return (MusicPivotPage)ParentPage;
            }
        }

        #region Initialization

        public MusicPivotViewModel(Page parentPage)
            : base(parentPage)
        {

            //music loader
            musicLoader = new BackgroundWorker();
            musicLoader.WorkerReportsProgress = false;
            // Cancellation is enabled so ViewOnNavigatedFrom can call CancelAsync on a worker that
            // is still running.
            musicLoader.WorkerSupportsCancellation = true;
            musicLoader.DoWork += MusicLoaderStartRequest;
            musicLoader.RunWorkerCompleted += MusicLoaderFinish;

            base.AutoAdvanceAfterQS = true;
        }

        /// <summary>
        /// After this runs musicLoader is null, so ModelLoad or ViewOnNavigatedFrom would throw;
        /// call it only when the page is finished with. The load-state handler is unhooked only
        /// from xnamusicall because randomlib never subscribes to it.
        /// </summary>
        public override void CleanReferences()
        {
            musicLoader.DoWork -= MusicLoaderStartRequest;
            musicLoader.RunWorkerCompleted -= MusicLoaderFinish;
            musicLoader = null;

            if (xnamusicall != null)
            {
                xnamusicall.Clear();
                xnamusicall.DeInitializeLibraryCollection();
                xnamusicall.OnLoadState -= XnaMusicAll_OnLoadState;
            }
            if (randomlib != null)
            {
                randomlib.Clear();
                randomlib.DeInitializeLibraryCollection();
            }

            base.CleanReferences();
        }

        #endregion

        #region Model changed une fois OnPageLoad terminer

        /// <summary>
        /// RunWorkerAsync throws InvalidOperationException if the worker is already busy, so this
        /// must be called once per load.
        /// </summary>
        internal void ModelLoad()
        {
            //chargement des chanson dans au format xna dans un background worker
            musicLoader.RunWorkerAsync();
        }

        #endregion
        #region Event handlers on this page

        public override void ViewOnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // On back navigation the last opened folder is reset to an item-less folder of type
            // Unknown.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                DMR.Instance().SharingStatus.LastOpenedMediaFolder = new MediaFolder(null, MediaLibraryBase.LibType.Unknown);
            }
            base.ViewOnNavigatedFrom(e);

            // CancelAsync only raises the CancellationPending flag; the worker stops only if its
            // handler checks that flag.
            if (musicLoader.IsBusy)
            {
                musicLoader.CancelAsync();
            }
        }

        #endregion
        #region BackgroundWorker events handler

        /// <summary>
        /// Load current library of songs
        /// </summary>
        void MusicLoaderStartRequest(object sender, DoWorkEventArgs ie)
        {
            // A new library object is built on every run; when it reports AlreadyLoaded the
            // grouping runs right away on the worker thread, otherwise grouping waits for the
            // OnLoadState callback.
            xnamusicall = new XnaMusicLibrary();
            if (!xnamusicall.AlreadyLoaded)
            {
                xnamusicall.OnLoadState += XnaMusicAll_OnLoadState;
                xnamusicall.InitializeLibraryCollection();
            }
            else
            {
                GroupAndBindSongs();
            }
        }

        /// <summary>
        /// Event call when Music Loader finished his job
        /// </summary>
        private void MusicLoaderFinish(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Add empty groups to lists
        /// </summary>
        /// <returns>List with added empty groups</returns>
        static List<PublicGrouping<string, XnaMusicItem>> AddEmptyGroups()
        {
            // Builds one empty group per header key, so that every letter header exists even when
            // no song falls under it. Keys come in this order: the lower-cased character at index
            // Length-3, then the first Length-3 characters, then the '◍' symbol. For a
            // 30-character resource that gives index 27 first, then indices 0 to 26, then the
            // symbol, 29 groups in all. A resource shorter than 3 characters throws on the index.
            Char symbol = '◍';
            int i = 0;
            String s = AppResources.NwwpDLNAalphabetText;

            List<PublicGrouping<string, XnaMusicItem>> emptyGroups = new List<PublicGrouping<string,XnaMusicItem>>();

            PublicGrouping<string, XnaMusicItem> emptyEnd = new PublicGrouping<string, XnaMusicItem>(s.ToLower()[s.Length - 3].ToString());
            emptyGroups.Add(emptyEnd);

            foreach (Char chars in s)
            {
                PublicGrouping<string, XnaMusicItem> empty = new PublicGrouping<string, XnaMusicItem>(chars.ToString());
                emptyGroups.Add(empty);
                i++;
                // i counts the characters already added, so the loop stops after exactly Length-3
                // of them and the last three characters are never used here (when Length is 3 the
                // check fails after one character, so that one is still added).
                if (i >= s.Length - 3) break;
            }

            PublicGrouping<string, XnaMusicItem> emptyNumber = new PublicGrouping<string, XnaMusicItem>(symbol.ToString());
            emptyGroups.Add(emptyNumber);

            return emptyGroups;
        }

        #region Event's handlers on data page, context menu

        /// <summary>
        /// Song selected for playing
        /// </summary>
        /// <param name="music"></param>
        public void SongSelected(XnaMusicItem music)
        {
            // If the selected song is the current song, go to the Now Playing page
            if ((mydmr.SharingStatus.LastSuccessfullyShared != null) && mydmr.SharingStatus.Sharing 
                && (mydmr.SharingStatus.LastSuccessfullyShared.MediaId == music.MediaId))
            {
                LaunchNowPlaying();
            }
            else// If not, launch the WMC module and play the selected song
            {
                // Items with MediaId 0 are treated as unplayable, and selecting one does nothing.
                if (music.MediaId != 0)
                {
                    XnaMusicLibrary xnaMusicLib = (XnaMusicLibrary)AppUtils.GetAppMusic2Data();
                    DMR.Instance().SharingStatus.LastOpenedMediaFolder = new MediaFolder(null, MediaLibraryBase.LibType.Unknown);
                    // SelectedItem is set before MediaLibrary(Music) runs; that call then clears
                    // the shared library and refills it with every song. UseXnaLib is set before
                    // the transition.
                    xnaMusicLib.SelectedItem = music;

                    MediaLibrary(MediaLibraryBase.LibType.Music);
                    mydmr.Playlist.UseXnaLib = true;

                    TransitionToPlaylistOrShowNotConnected2(typeof(XnaMusicLibrary));
                }
            }
        }
        #endregion

        #region Event's handlers on data context

        /// <summary>
        /// Call when the model request loading data event is raised
        /// </summary>
        private void XnaMusicAll_OnLoadState(object sender, EventArgs e)
        {
            RunWorkerCompletedEventArgs ie = e as RunWorkerCompletedEventArgs;
            if (!ie.Cancelled)
            {
                XnaBwWorkArg arg = ie.Result as XnaBwWorkArg;
                if (arg.type == XnaBackgroundWorker.XnaBwWorkType.loadSongs)
                {
                    xnamusicall.InitializeLibraryCollection2();
                    GroupAndBindSongs();
                }
            }
        }

        /// <summary>
        /// Group Song/Artist/Album
        /// </summary>
        private void GroupAndBindSongs()
        {
            List<PublicGrouping<String, XnaMusicItem>> emptyGroups = AddEmptyGroups();

            String s = AppResources.NwwpDLNAalphabetText;
            // Sort order for the headers, matching AddEmptyGroups: the character at index
            // Length-3, then the first Length-3 characters, then '◍'. IndexOf returns -1 for any
            // key that is not in this string, so such groups sort ahead of all the others.
            String ReorderedGroups = s.Substring(s.Length - 3, 1) + s.Substring(0, s.Length - 3) + "◍";

            // Songs are grouped by their Key, and the groups are ordered by where that key sits in
            // ReorderedGroups and wrapped in PublicGrouping for the list box.
            IEnumerable<PublicGrouping<String, XnaMusicItem>> tempGroupedSongList = xnamusicall.Cast<XnaMusicItem>().GroupBy(music => music.Key).OrderBy(c => ReorderedGroups.IndexOf(c.Key)).Select(c => new PublicGrouping<String, XnaMusicItem>(c));
            // Merges the filled groups with the empty header groups and reorders the union by the
            // same index. ToList runs the query now, on this thread, before the result is handed
            // to the dispatcher.
            List<PublicGrouping<String, XnaMusicItem>> groupedSongList = (from t in tempGroupedSongList.Union(emptyGroups) orderby ReorderedGroups.IndexOf(t.Key) select t).ToList();

            // ItemsSource must be set on the UI thread; the MusicPage null check covers a page
            // that is already gone by the time the dispatcher runs this.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (MusicPage != null)
                {
                    MusicPage.SongsListBox.ItemsSource = groupedSongList;

                    if (xnamusicall.Count > 0)
                    {
                        MusicPage.AllLonelyText.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // With no songs the empty-list text is shown and the list box is hidden
                        // entirely.
                        MusicPage.AllLonelyText.Visibility = Visibility.Visible;
                        MusicPage.SongsListBox.Visibility = Visibility.Collapsed;
                    }
                }
            });

            // Songs pass through NotExistYet for the artist type and are sorted by Artist before
            // grouping by the artist key, so entries inside each header stay in artist order. This
            // query is not materialized; it is evaluated when the list box enumerates it.
            IEnumerable<PublicGrouping<String, XnaMusicItem>> tempGroupedArtistList = xnamusicall.Cast<XnaMusicItem>().Where(song => NotExistYet(MediaLibraryBase.LibType.ArtistMusic, song, xnamusicall)).OrderBy(song => song.Artist).GroupBy(song => song.GetKey(MediaLibraryBase.LibType.ArtistMusic)).OrderBy(a => ReorderedGroups.IndexOf(a.Key)).Select(a => new PublicGrouping<String, XnaMusicItem>(a));
            IOrderedEnumerable<PublicGrouping<String, XnaMusicItem>> artists = from t in tempGroupedArtistList.Union(emptyGroups) orderby ReorderedGroups.IndexOf(t.Key) select t;

            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (MusicPage != null)
                {
                    MusicPage.ArtistsListBox.ItemsSource = artists;

                    // Visibility here is decided by the total song count, not by how many artist
                    // entries the query produces.
                    if (xnamusicall.Count > 0)
                        MusicPage.ArtistLonelyText.Visibility = Visibility.Collapsed;
                    else
                        MusicPage.ArtistLonelyText.Visibility = Visibility.Visible;
                }
            });

            IEnumerable<PublicGrouping<String, XnaMusicItem>> tempGroupedAlbumList = xnamusicall.Cast<XnaMusicItem>().Where(song => NotExistYet(MediaLibraryBase.LibType.AlbumMusic, song, xnamusicall)).OrderBy(song => song.Album).GroupBy(song => song.GetKey(MediaLibraryBase.LibType.AlbumMusic)).OrderBy(a => ReorderedGroups.IndexOf(a.Key)).Select(a => new PublicGrouping<String, XnaMusicItem>(a));
            IOrderedEnumerable<PublicGrouping<String, XnaMusicItem>> albums = from t in tempGroupedAlbumList.Union(emptyGroups) orderby ReorderedGroups.IndexOf(t.Key) select t;

            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (MusicPage != null)
                {
                    MusicPage.AlbumsListBox.ItemsSource = albums;

                    if (xnamusicall.Count > 0)
                        MusicPage.AlbumLonelyText.Visibility = Visibility.Collapsed;
                    else
                        MusicPage.AlbumLonelyText.Visibility = Visibility.Visible;
                }
            });

            // Genres are a flat sorted list with no headers, and the query is deferred like the
            // artist and album ones.
            IOrderedEnumerable<XnaMusicItem> genres = xnamusicall.Cast<XnaMusicItem>().Where(song => NotExistYet(MediaLibraryBase.LibType.GenreMusic, song, xnamusicall)).OrderBy(song => song.Genre);

            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (MusicPage != null)
                {
                    MusicPage.GenresListBox.ItemsSource = genres;

                    // Count() enumerates the genre query again on the UI thread.
                    if (genres.Count() > 0)
                        MusicPage.GenresLonelyText.Visibility = Visibility.Collapsed;
                    else
                        MusicPage.GenresLonelyText.Visibility = Visibility.Visible;
                }
            });

            List<PlayLists> pList = new List<PlayLists>();
            // MediaLibrary here is the XNA Framework type, not the MediaLibrary(type) method of
            // this class; the using statement disposes it after all playlists have been read.
            using (MediaLibrary library = new MediaLibrary())
            foreach (Playlist p in library.Playlists)
            {
                // Each device playlist becomes one PlayLists row, whose Count is the number of
                // songs the playlist reports.
                pList.Add(new PlayLists { Name = p.Name, Count = p.Songs.Count });

                foreach (Song song in p.Songs)
                {
                    foreach (XnaMusicItem music in xnamusicall)
                    {
                        // Each song in the playlist is matched to the first XnaMusicItem wrapping
                        // it. Playlist names accumulate in a semicolon-separated string: a song in
                        // "Road" and then "Gym" ends up with "Road;Gym". Only the first matching
                        // item is tagged because of the break.
                        if (song == music.music)
                        {
                            // Assumes Playlist is never null, since Length is read before anything
                            // is assigned.
                            if (music.Playlist.Length > 0)
                            {
                                music.Playlist = music.Playlist + ";" + p.Name;
                                break;
                            }
                            music.Playlist = p.Name;
                            break;
                        }
                    }
                }
            }
            // Marks the playlist row of the item currently being shared. PlaylistIndex must be
            // below pList.Count, otherwise the indexer throws.
            if ((mydmr.SharingStatus.LastSuccessfullyShared != null) && mydmr.SharingStatus.Sharing
                && mydmr.ConnectionState == DMRConnection.StateType.connected && mydmr.SharingStatus.LastSuccessfullyShared.PlaylistIndex>=0)
            {
                pList[mydmr.SharingStatus.LastSuccessfullyShared.PlaylistIndex].IsVisible=true;
            }

            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (MusicPage != null)
                {
                    MusicPage.PlaylistListBox.ItemsSource = pList;
                    MusicPage.PlaylistListBox2.ItemsSource = pList;

                    if (pList.Count() > 0)
                        MusicPage.PlaylistLonelyText.Visibility = Visibility.Collapsed;
                    else
                        MusicPage.PlaylistLonelyText.Visibility = Visibility.Visible;
                }
            });

            // Clearing Waiting here sends the dispatched property change once every list has been
            // scheduled for binding.
            Waiting = false;
        }

        /// <summary>
        /// Called when Play button is pressed, in All/Artists/Albums/Playlists
        /// </summary>
        public void Play_Group_Selected(XnaMusicItem music, MediaLibraryBase.LibType type)
        {
            XnaMusicLibrary xnaMusicLib = (XnaMusicLibrary)AppUtils.GetAppMusic2Data();
            // SelectedItem has to be set before MediaLibrary(type), because that method uses it as
            // the filter key for every type except Music.
            xnaMusicLib.SelectedItem = music;
            DMR.Instance().SharingStatus.LastOpenedMediaFolder = new MediaFolder(music, type);
	    MediaLibrary(type);

            if(xnaMusicLib.Count > 0)
            {
                int i = 0;
                // Looks for the first playable item; when every item has MediaId 0 the method
                // returns with the library already filled but starts no playback.
                while(i < xnaMusicLib.Count && xnaMusicLib[i].MediaId == 0)
                    i++;
                if(i == xnaMusicLib.Count)
                    return;

                // For albums the tracks are sorted and playback starts at the album's first track
                // rather than the song that was pressed; for other types the pressed song becomes
                // the current media.
                if (type == MediaLibraryBase.LibType.AlbumMusic)
                {
                    MusicListViewModel.SortSongsAlbumly(xnaMusicLib);
                    xnaMusicLib.SelectedItem = (XnaMusicItem)xnaMusicLib[0];
                    xnaMusicLib.CurrentMedia = xnaMusicLib.SelectedItem.MediaId;
                }
                else 
                    xnaMusicLib.CurrentMedia = music.MediaId;

                mydmr.Playlist.UseXnaLib = true;

                TransitionToPlaylistOrShowNotConnected2(typeof(XnaMusicLibrary));
            }      
        }

        /// <summary>
        /// Navigate to Artists/Albums in All
        /// </summary>
        /// <param name="music"></param>
        public void Artist_open(XnaMusicItem music)
        {
            XnaMusicLibrary xnaMusicLib = (XnaMusicLibrary)AppUtils.GetAppMusic2Data();
            xnaMusicLib.SelectedItem = music;
            // The artist filter compares the artist of each underlying XNA song's album with that
            // of the selected song.
            MediaLibrary(MediaLibraryBase.LibType.ArtistMusic);
            MusicPage.NavigationService.Navigate(new Uri("/MusicArtistsPage.xaml?type=Artist&Title=albums&mediaID=0", UriKind.Relative));
        }

        /// <summary>
        /// Open Album Page in All
        /// </summary>
        /// <param name="music"></param>
        public void Album_open(XnaMusicItem music)
        {
            XnaMusicLibrary xnaMusicLib = (XnaMusicLibrary)AppUtils.GetAppMusic2Data();
            xnaMusicLib.SelectedItem = music;

            DMR.Instance().SharingStatus.LastOpenedMediaFolder = new MediaFolder(music, MediaLibraryBase.LibType.AlbumMusic);

            MediaLibrary(MediaLibraryBase.LibType.AlbumMusic);
            MusicPage.NavigationService.Navigate(new Uri("/MusicAlbumPage.xaml?type=Album&Title=album&mediaID=0", UriKind.Relative));
        }

        public void Genre_open(XnaMusicItem music)
        {
            XnaMusicLibrary xnaMusicLib = (XnaMusicLibrary)AppUtils.GetAppMusic2Data();
            xnaMusicLib.SelectedItem = music;
            DMR.Instance().SharingStatus.LastOpenedMediaFolder = new MediaFolder(music, MediaLibraryBase.LibType.GenreMusic);
            MediaLibrary(MediaLibraryBase.LibType.GenreMusic);
            // The genre name is escaped because it becomes a query-string value.
            Uri uri = new Uri("/MusicAlbumPage.xaml?type=Genre&mediaID=0" + "&Title=" + Uri.EscapeDataString(music.Genre), UriKind.Relative);
            MusicPage.NavigationService.Navigate(uri);
        }

        public void Playlist_open(XnaMusicItem music)
        {
            XnaMusicLibrary xnaMusicLib = (XnaMusicLibrary)AppUtils.GetAppMusic2Data();
            xnaMusicLib.SelectedItem = music;
            DMR.Instance().SharingStatus.LastOpenedMediaFolder = new MediaFolder(music, MediaLibraryBase.LibType.MusicPlaylists);
            MediaLibrary(MediaLibraryBase.LibType.MusicPlaylists);
            // Title carries the item's whole Playlist string, which may hold several names joined
            // by ';'. The MusicPlaylists filter keeps only items whose string is exactly equal to
            // it.
            MusicPage.NavigationService.Navigate(new Uri("/MusicAlbumPage.xaml?type=Playlist" + "&mediaID=0" + "&Title=" + music.Playlist + "&Index=" + music.PlaylistIndex, UriKind.Relative));
        }

        #endregion

        #region Playlists

        /// <summary>
        /// Called when Play button is pressed from Playlist view
        /// </summary>
        public void Playlist_play(PlayLists plist, int selectedIndex)
        {
            // Collects the members of the playlist from the semicolon-joined Playlist strings: an
            // exact match, the name followed by ';' (first or middle position), or ';' followed by
            // the name (last or middle position). For "Road;Gym" with plist "Gym", the third test
            // matches.
            XnaMusicLibrary xnaMusicLib = (XnaMusicLibrary)AppUtils.GetAppMusic2Data();
            xnaMusicLib.Clear();

            foreach (XnaMusicItem music in xnamusicall)
            {
                if (music.Playlist == plist.Name)
                {
                    xnaMusicLib.Add(music);
                    continue;
                }
                else if (music.Playlist.Contains(plist.Name + ";"))
                {
                    xnaMusicLib.Add(music);
                    continue;
                }
                else if (music.Playlist.Contains(";" + plist.Name))
                {
                    xnaMusicLib.Add(music);
                    continue;
                }
            }

            // UseXnaLib is set even when no songs match and no transition follows.
            mydmr.Playlist.UseXnaLib = true;

            if (xnaMusicLib.Count > 0)
            {
                int index = 0;
                // The scan only confirms that at least one item is playable; the selection below
                // is still element 0, whatever its MediaId.
                while (index < xnaMusicLib.Count && xnaMusicLib[index].MediaId == 0)
                    index++;
                if (index == xnaMusicLib.Count)
                    return;

                xnaMusicLib.SelectedItem = (XnaMusicItem)xnaMusicLib.ElementAt(0);

                TransitionToPlaylistOrShowNotConnected2(typeof(XnaMusicLibrary));
            }
        }

        /// <summary>
        /// Open Selected Playlist
        /// </summary>
        public void Playlist_open(PlayLists plist, int selectedIndex)
        {
            // Uses the same membership test as Playlist_play, but navigates to the playlist page
            // instead of playing. selectedIndex is passed on as the Index query value.
            XnaMusicLibrary xnaMusicLib = (XnaMusicLibrary)AppUtils.GetAppMusic2Data();
            xnaMusicLib.Clear();

            foreach(XnaMusicItem music in xnamusicall)
            {
                if (music.Playlist == plist.Name)
                {
                    xnaMusicLib.Add(music);
                    continue;
                }
                else if (music.Playlist.Contains(plist.Name + ";"))
                {
                    xnaMusicLib.Add(music);
                    continue;
                }
                else if (music.Playlist.Contains(";" + plist.Name))
                {
                    xnaMusicLib.Add(music);
                    continue;
                }
            }

            Uri uri = new Uri("/MusicAlbumPage.xaml?type=Playlist" + "&mediaID=0" + "&Title=" + Uri.EscapeDataString(plist.Name) + "&Index=" + selectedIndex, UriKind.Relative);
            MusicPage.NavigationService.Navigate(uri);
        }
        #endregion

        /// <summary>
        /// Clears the marker on every playlist row, then marks the row at the shared item's
        /// PlaylistIndex under the same conditions used while binding. Items that are not PlayLists
        /// would make the cast return null and throw.
        /// </summary>
        public void HighlightPlaylist()
        {
            for (int i = 0; i < MusicPage.PlaylistListBox.Items.Count; i++)
            {
                (MusicPage.PlaylistListBox.Items[i] as PlayLists).IsVisible = false;
            }
            if ((mydmr.SharingStatus.LastSuccessfullyShared != null) && mydmr.SharingStatus.Sharing
                && mydmr.ConnectionState == DMRConnection.StateType.connected && mydmr.SharingStatus.LastSuccessfullyShared.PlaylistIndex >= 0)
            {
                (MusicPage.PlaylistListBox.Items[mydmr.SharingStatus.LastSuccessfullyShared.PlaylistIndex] as PlayLists).IsVisible = true;
            }

        }

        /// <summary>
        /// Open Random playlist
        /// </summary>
        public void Random_All_Play()
        {
            // songsAvailable becomes true as soon as any song has a nonzero MediaId.
            bool songsAvailable = false;
            for (Int32 i = 0; i < xnamusicall.Count; i++)
            {
                if (xnamusicall[i].MediaId != 0)
                {
                    songsAvailable = true;
                    break;
                }
            }
            if (xnamusicall.Count > 0)
            {
                if (songsAvailable)
                {
                    // Masking keeps the low 16 bits of the tick count, so the seed is between 0
                    // and 65535.
                    Random RdmGen = new Random((int)DateTime.Now.Ticks & 0X0000FFFF);
                    if (randomlib == null)
                    {
                        randomlib = (XnaMusicLibrary)AppUtils.GetAppMusic2Data();
                    }
                    randomlib.Clear();
                    foreach (MediaItemBase music in xnamusicall)
                    {
                        // Each song is inserted at a random position between 0 and the current
                        // count, inclusive, which builds a random permutation. For example, A goes
                        // to 0, B to 0 or 1, and C to 0, 1 or 2.
                        randomlib.Insert(RdmGen.Next(0, randomlib.Count + 1), music);
                    }

                    // The first shuffled item becomes both current and selected, even if its
                    // MediaId is 0.
                    randomlib.CurrentMedia = randomlib[0].MediaId;
                    randomlib.SelectedItem = randomlib[0] as XnaMusicItem;
                    mydmr.Playlist.UseXnaLib = true;
                    TransitionToPlaylistOrShowNotConnected2(typeof(XnaMusicLibrary));

                }
            }
        }
        
        #region MediaLibraryBase Member

        protected override MediaLibraryBase ActiveMediaLibrary()
        {
            // Null until the worker has created the library.
            return xnamusicall;
        }

        protected override MediaLibraryBase MediaLibrary(MediaLibraryBase.LibType type)
        {
            // Clears the shared library and refills it from xnamusicall according to type,
            // comparing each item with SelectedItem after the Clear. For every type except Music
            // the caller must therefore have set SelectedItem, or this throws. Types with no case
            // leave the library empty.
            XnaMusicLibrary xnaMusicLib = (XnaMusicLibrary)AppUtils.GetAppMusic2Data();
            xnaMusicLib.Clear();
            switch (type)
            {
                case MediaLibraryBase.LibType.ArtistMusic: //from artist
                    foreach (XnaMusicItem music in xnamusicall)
                    {
                        if (music.music.Album.Artist == xnaMusicLib.SelectedItem.music.Album.Artist)
                        {
                            xnaMusicLib.Add(music);
                        }
                    }
                    break;
                case MediaLibraryBase.LibType.AlbumMusic: //from album
                    foreach (XnaMusicItem music in xnamusicall)
                    {
                        if (music.Album == xnaMusicLib.SelectedItem.Album)
                        {
                            xnaMusicLib.Add(music);
                        }

                    }
                    break;
                case MediaLibraryBase.LibType.Music://from main music
                    foreach (XnaMusicItem music in xnamusicall)
                    {
                        xnaMusicLib.Add(music);
                    }
                    break;
                case MediaLibraryBase.LibType.MusicPlaylists://from music playlists 
                    foreach (XnaMusicItem music in xnamusicall)
                    {
                        // This is an exact comparison of the whole semicolon-joined string, unlike
                        // the Contains tests used in Playlist_play and Playlist_open.
                        if (music.Playlist == xnaMusicLib.SelectedItem.Playlist)
                        {
                            xnaMusicLib.Add(music);
                        }
                    }
                    break;
                case MediaLibraryBase.LibType.GenreMusic://from music genre 
                    foreach (XnaMusicItem music in xnamusicall)
                    {
                        if (music.Genre == xnaMusicLib.SelectedItem.Genre)
                        {
                            xnaMusicLib.Add(music);
                        }
                    }
                    break;
            }
            return xnaMusicLib;
        }

        protected override MediaLibraryBase.LibType ActiveMediaLibraryType()
        {
            // The pivot always reports the plain Music type, whichever tab is active.
            return MediaLibraryBase.LibType.Music;
        }

        protected override void DeHighlightCurrentSharedItem()
        {
            // Removes both the item border and the folder border of the last shared media, each
            // only when it exists.
            MediaItemBase lastItem = GetLastSharedItem(mydmr.SharingStatus.LastSuccessfullyShared);
            if (lastItem != null)
            {
                lastItem.IsBorderVisible = false;
            }
            if ((mydmr.SharingStatus.LastSuccessfullySharedMediaFolder != null) && (mydmr.SharingStatus.LastSuccessfullySharedMediaFolder.MediaItem != null))
            {
                mydmr.SharingStatus.LastSuccessfullySharedMediaFolder.MediaItem.IsFolderBorderVisible = false;
            }

        }

        /// <summary>
        /// The argument is ignored; the result always comes from SharingStatus. As a side effect,
        /// the playlist row at the shared item's PlaylistIndex is shown or hidden to match the
        /// Sharing flag, and that index must be within the list box items.
        /// </summary>
        protected override MediaItemBase GetLastSharedItem(MediaItemBase lastSharedItem)
        {
            if ((mydmr.SharingStatus.LastSuccessfullyShared != null) && (mydmr.SharingStatus.LastSuccessfullyShared is XnaMusicItem))
            {
                int i = (mydmr.SharingStatus.LastSuccessfullyShared as XnaMusicItem).PlaylistIndex;
                if (i >= 0 && MusicPage != null)
                {
                    (MusicPage.PlaylistListBox.Items[i] as PlayLists).IsVisible = mydmr.SharingStatus.Sharing && true;
                }
            }
            return mydmr.SharingStatus.LastSuccessfullyShared;
        }
        #endregion

        /// <summary>
        /// Disposes both libraries only when called with true; with false it does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (randomlib != null)
                    randomlib.Dispose();
                if (xnamusicall != null)
                    xnamusicall.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

}
