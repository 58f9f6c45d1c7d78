/*
 * Code-behind for a pivot page that lists music by songs, artists, albums, playlists and genres,
 * passing each tap to a MusicPivotViewModel that the constructor builds around the page itself. On
 * a new navigation the view model loads its data; on any other arrival it only re-highlights the
 * playlist. Leaving by Back unhooks the sharing indicator and the model and sets model to null so
 * the page can be released. A single song tap waits on a background thread to tell it apart from a
 * double tap; the doubletap flag is shared between the gesture handlers and that thread. Two
 * converters turn a letter group into foreground and background brushes that are dimmed when the
 * group is empty.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;
using DlnaApplication.ViewModel.Classes;
using DlnaApplication.Model;
using System.Windows.Data;
using System.Globalization;
using Microsoft.Phone.Controls;
using System.Windows.Controls;

namespace DlnaApplication
{
    public partial class MusicPivotPage : DlnaPhoneApplicationPage
    {
        MusicPivotViewModel model;

        public MusicPivotPage()
        {
            InitializeComponent();
            model = new MusicPivotViewModel(this);
            // The indicator reads the shared sharing status of the DMR singleton, not the page's
            // own view model.
            this.sharingIndicator.DataContext = Model.DMR.instance.SharingStatus;
            DataContext = this.model;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            model.ViewOnNavigatedTo(null, e);

            // New means a first arrival, so the data is loaded; returning to a page kept on the
            // back stack reuses the loaded data and only refreshes the playlist highlight.
            if (e.NavigationMode.Equals(NavigationMode.New))
            {
                model.ModelLoad();
            }
            else
            {
                model.HighlightPlaylist();
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            model.ViewOnNavigatedFrom(e);
            // Only a Back navigation pops this page for good; forward navigations leave it on the
            // back stack, so its model and bindings must stay intact for the return.
            if (e.NavigationMode == NavigationMode.Back)
            {
                if (this.sharingIndicator != null)
                {
                    sharingIndicator.CleanReferences();
                    this.sharingIndicator.DataContext = null; 
                }
                if (model != null)
                {
                    model.CleanReferences();
                    model = null;
                }
                this.DataContext = null;
                // Removal works because delegates compare equal by target and method, so this new
                // delegate matches the one attached earlier.
                this.Loaded -= new System.Windows.RoutedEventHandler(DlnaPhoneApplicationPage_Loaded); 
            }
        }

        private void DlnaPhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the exact culture names pl-PL and ru-RU pick the second playlist list; every
            // other culture, including neutral "pl" or "ru", gets the first one.
            if (CultureInfo.CurrentCulture.Name.Equals("pl-PL") || CultureInfo.CurrentCulture.Name.Equals("ru-RU"))
            {
                this.PlaylistListBox2.Visibility = System.Windows.Visibility.Visible;
                this.PlaylistListBox.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.PlaylistListBox2.Visibility = System.Windows.Visibility.Collapsed;
                this.PlaylistListBox.Visibility = System.Windows.Visibility.Visible;
            }

        }

        /// <summary>
        /// Set by Song_DoubleTap on the UI thread and read and cleared by the waiter thread started
        /// in Song_Tap.
        /// </summary>
        bool doubletap = false;
        private void Song_DoubleTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            doubletap = true;
        }

        private void sharingIndicator_Tap(object sender, View.Controls.SharingIndicatorEventArgs e)
        {
            model.LaunchNowPlaying();
        }

        private void LongListSelector_GroupViewOpened(object sender, GroupViewOpenedEventArgs e)
        {

        }

        private void LongListSelector_GroupViewClosing(object sender, GroupViewClosingEventArgs e)
        {

        }

        /// <summary>
        /// A double tap also raises Tap, so the choice between select and quick share is put off
        /// for 350 ms to let DoubleTap set the flag first.
        /// </summary>
        private void Song_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            XnaMusicItem clicked = (XnaMusicItem)((TextBlock)sender).DataContext;

            Thread waiter = new System.Threading.Thread(new ThreadStart(delegate()
            {
                try
                {
                    Thread.Sleep(350);
                }
                catch (ArgumentOutOfRangeException) { }
                finally
                {
                    // Example: a tap at 0 ms and a DoubleTap at about 200 ms set the flag, so at
                    // 350 ms the thread clears it and quick-shares the song; with no second tap
                    // the song is selected.
                    if (doubletap)
                    {
                        doubletap = false;
                        // The model and page controls belong to the UI thread, so the action is
                        // marshalled back through the Dispatcher instead of running on the waiter
                        // thread.
                        Dispatcher.BeginInvoke(() =>
                        {
                            try
                            {
                                PivotItem item = (PivotItem)MusicPivot.SelectedItem;
                            }
                            catch (UnauthorizedAccessException) { } 
                            // A Back navigation during the 350 ms wait sets model to null, so the
                            // queued action checks for it before use.
                            if (model != null)
                            {
                                model.QuickShare(clicked);
                            }
                        });
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(() =>
                         {
                             if (model != null)
                             {
                                 model.SongSelected(clicked);
                             }
                         });
                    }
                }
            }));
            waiter.Name = "waiter";
            waiter.Start();
        }

        private void allSongs_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The play image acts at once with no double-tap wait, unlike Song_Tap.
            XnaMusicItem clicked = (XnaMusicItem)((Image)sender).DataContext;
            model.SongSelected(clicked);
        }

        private void Artists_Open_tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            XnaMusicItem clicked = (XnaMusicItem)((TextBlock)sender).DataContext;
            model.Artist_open(clicked);
        }

        private void Artists_play_tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            XnaMusicItem clicked = (XnaMusicItem)((Image)sender).DataContext;
            model.Play_Group_Selected(clicked, MediaLibraryBase.LibType.ArtistMusic);
        }

        private void Ablums_Play_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            XnaMusicItem clicked = (XnaMusicItem)((Grid)sender).DataContext;
            model.Play_Group_Selected(clicked, MediaLibraryBase.LibType.AlbumMusic);
        }

        private void Album_Open_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            XnaMusicItem clicked = (XnaMusicItem)((StackPanel)sender).DataContext;
            model.Album_open(clicked);
        }

        private void Playlist_Open_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            PlayLists clicked = (PlayLists)((StackPanel)sender).DataContext;
            // The selected index is read from whichever playlist list the Loaded handler made
            // visible, so it matches the list the user tapped.
            model.Playlist_open(clicked, (this.PlaylistListBox2.Visibility == Visibility.Visible ? this.PlaylistListBox2 : this.PlaylistListBox).SelectedIndex);
        }

        private void Playlist_play_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            PlayLists clicked = (PlayLists)((Image)sender).DataContext;
            model.Playlist_play(clicked, (this.PlaylistListBox2.Visibility == Visibility.Visible ? this.PlaylistListBox2 : this.PlaylistListBox).SelectedIndex);
        }

        private void Genre_open_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            XnaMusicItem clicked = (XnaMusicItem)((TextBlock)sender).DataContext;
            model.Genre_open(clicked);
        }

        private void Genre_play_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            XnaMusicItem clicked = (XnaMusicItem)((Image)sender).DataContext;
            model.Play_Group_Selected(clicked, MediaLibraryBase.LibType.GenreMusic);
        }

        private void Random_All_Play_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            model.Random_All_Play();
        }
    }

    /// <summary>
    /// Returns DlnaSemiBoldBrush for an empty group and white otherwise; a null value or one that
    /// is not a string-keyed XnaMusicItem grouping gives null.
    /// </summary>
    public class GroupToForegroundBrushValueConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            PublicGrouping<string, XnaMusicItem> input = value as PublicGrouping<string, XnaMusicItem>;
            Object output = null;
            if (input != null)
            {
                if (input.Count == 0)
                {
                    output = (SolidColorBrush)(App.Current.Resources["DlnaSemiBoldBrush"]);
                }
                else
                    output = new SolidColorBrush(Colors.White);
            }
            return output;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way conversion is supported; a two-way binding that writes back throws
            // here.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Returns DlnaBackgroundBrushGrey for an empty group and the phone accent brush otherwise, and
    /// null for any other input.
    /// </summary>
    public class GroupToBackgroundBrushValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            PublicGrouping<string, XnaMusicItem> input = value as PublicGrouping<string, XnaMusicItem>;
            Object output = null;
            if (input != null)
            {
                if (input.Count == 0)
                {
                    output = (SolidColorBrush)(App.Current.Resources["DlnaBackgroundBrushGrey"]);
                }
                else
                    output = (SolidColorBrush)(App.Current.Resources["PhoneAccentBrush"]);
            }
            return output;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
