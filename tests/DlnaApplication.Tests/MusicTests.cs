/*
 * Drives music sharing end to end: an album plays on a renderer, with pause and resume, sharing
 * switched off and on during a renderer command, fast forward, and moving on by itself when a
 * two-second song ends. The scenario then opens a playlist and checks its songs, and finally taps
 * a song on each music page and goes back at once, expecting no exception to reach
 * UnhandledException. A separate test checks how MediaComConverters turns the engine's art string
 * back into bytes. The helpers read long lists through their groups and templates, and Click waits
 * on the view model's private BackgroundWorker, so each click is sent only after the previous
 * renderer command is done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DlnaApplication.Model;
using DlnaApplication.Utils;
using DlnaApplication.ViewModel;
using MediaSharing;
using Microsoft.Phone.Controls;
using PhoneHost;
using PhoneStandIn;
using Xunit;
using static DlnaApplication.Tests.PhoneSession;

namespace DlnaApplication.Tests
{
    public class MusicTests
    {
        [Fact]
        public void AlbumPlaysOnTheRendererNextAndAutoAdvanceThenPlaylistOpens()
        {
            string dir = PhoneMaker.Make((phone, folder) =>
            {
                phone.Renderers.Add(new RendererInfo { Udn = "uuid:tv-1", Name = "Kitchen TV" });
                // The first song lasts 30 seconds so that it is still playing through the pause
                // and sharing steps; the other two last 2 seconds so that moving on by itself
                // comes quickly.
                phone.Songs.Add(new SongInfo { Title = "One", Artist = "The Band", Album = "Trio", Genre = "Rock", Seconds = 30, Track = 1 });
                phone.Songs.Add(new SongInfo { Title = "Two", Artist = "The Band", Album = "Trio", Genre = "Rock", Seconds = 2, Track = 2 });
                phone.Songs.Add(new SongInfo { Title = "Three", Artist = "The Band", Album = "Trio", Genre = "Rock", Seconds = 2, Track = 3 });
                // A 12-pixel-wide picture, which is why the now-playing image is later expected to
                // be 12 pixels wide.
                phone.AlbumArt["Trio"] = PhoneMaker.Picture(folder, "trio.jpg", 12, 12, 90, new DateTime(2012, 1, 2)).File;
                // The playlist names Three before One, while its page is later expected to list
                // One, then Three.
                phone.Playlists.Add(new PlaylistInfo { Name = "Evening", Songs = { "Three", "One" } });
            });
            Run(dir, typeof(MusicTests), "PlayAlbumThenOpenPlaylist");
        }

        public static void PlayAlbumThenOpenPlaylist()
        {
            Phone phone = Phone.Launch(null);
            MainPage main = Shown<MainPage>(phone);
            // main is replaced by the page that ConnectFromMainPage returns after connecting.
            main = ConnectFromMainPage(phone);

            Tap(main, "musicTextBlock");
            MusicPivotPage pivot = Shown<MusicPivotPage>(phone);
            Assert.Equal("MUSIC", Ui(() => Named<Pivot>(pivot, "MusicPivot").Title));
            Assert.Equal("songs", Ui(() => Named<PivotItem>(pivot, "songs").Header));
            LongListSelector albums = Named<LongListSelector>(pivot, "AlbumsListBox");
            // The scenario expects consecutive media IDs from SongBase, one per song, in the order
            // the songs were added.
            uint one = PhoneFolder.SongBase, two = PhoneFolder.SongBase + 1, three = PhoneFolder.SongBase + 2;
            // The album can be listed before its MediaId is filled in, hence the wait for a
            // nonzero ID.
            Until(() => Items(albums).Length == 1 && Items(albums)[0].MediaId != 0, "the album listed with its songs' IDs");
            XnaMusicItem album = Ui(() => Items(albums)[0]);
            Assert.Equal("Trio", Ui(() => album.Album));
            Assert.Equal(one, Ui(() => album.MediaId));

            // The album's art: a tap plays the album from its first song
            Ui(() => ((Panel)Row(albums, album)).Children[0].RaiseTap());
            MusicSharingScreen screen = Shown<MusicSharingScreen>(phone);
            Until(() => Renderers.State == (uint)RenderState.PLAYING && Renderers.ItemId == one, "the first song playing");
            Assert.Equal(MediaType.Music, Renderers.ItemType);
            Until(() => Text(screen, "SongTitle") == "One", "the first song's title");
            Assert.Equal("Trio", Text(screen, "SongAlbum"));
            Assert.Equal("The Band", Text(screen, "SongArtist"));
            MusicSharingViewModel vm = Ui(() => (MusicSharingViewModel)screen.DataContext);
            Assert.Equal(12, Ui(() => ((BitmapSource)vm.NowPlayingImage.Source).PixelWidth));

            // btnPlay toggles the song: a first click pauses it, a second click plays it again.
            Click(screen, vm, "btnPlay");
            Until(() => Renderers.State == (uint)RenderState.PAUSED, "the first song paused");
            Click(screen, vm, "btnPlay");
            Until(() => Renderers.State == (uint)RenderState.PLAYING && Renderers.ItemId == one, "the first song playing again");

            // Sharing switched off right after a press, while the app still talks to the renderer: the renderer stops; on again, it plays
            OneTurn(() => { ((Button)screen.FindName("btnPlay")).RaiseClick(); vm.AllowSharing = false; }, "sharing off during a renderer command");
            Until(() => Renderers.State == (uint)RenderState.STOPPED, "the renderer stopped");
            // Sharing is switched back on only after the stop has finished on the worker.
            Until(() => !Worker(vm).IsBusy, "the stop done");
            Ui(() => vm.AllowSharing = true);
            Until(() => Renderers.State == (uint)RenderState.PLAYING && Renderers.ItemId == one, "the first song playing after sharing is on again");

            Click(screen, vm, "btnFForward");
            Until(() => Renderers.State == (uint)RenderState.PLAYING && Renderers.ItemId == two, "the second song playing");
            Until(() => Text(screen, "SongTitle") == "Two", "the second song's title");

            // Two seconds later the second song has run out and the app starts the third by itself
            Until(() => Renderers.State == (uint)RenderState.PLAYING && Renderers.ItemId == three, "the third song playing", 6);
            Until(() => Text(screen, "SongTitle") == "Three", "the third song's title");

            Ui(() => phone.App.RootFrame.RaiseBackKeyPress());
            pivot = Shown<MusicPivotPage>(phone);
            ListBox playlists = Named<ListBox>(pivot, "PlaylistListBox");
            Until(() => playlists.Items.Count == 1, "the playlist listed");
            // A finger on the row selects it, then its text opens the playlist
            Ui(() => playlists.SelectedIndex = 0);
            Ui(() => ((Panel)((ContentControl)playlists.ItemContainerGenerator.ContainerFromIndex(0)).Content).Children[1].RaiseTap());
            MusicAlbumPage page = Shown<MusicAlbumPage>(phone);
            Assert.Equal("Evening", Text(page, "PageTitle"));
            Assert.Equal(Visibility.Visible, Ui(() => Named<Grid>(page, "Lists").Visibility));
            ListBox songs = Named<ListBox>(page, "ListListBox");
            Assert.Equal(new[] { "One", "Three" }, Ui(() => songs.Items.Cast<XnaMusicItem>().Select(s => s.Title).ToArray()));

            // On each music page a tap on a song, then back before a double tap could follow: the page left does nothing
            List<Exception> crashes = new List<Exception>();
            // Collects every exception raised as UnhandledException from this point on, for the
            // check at the end.
            Ui(() => phone.App.UnhandledException += (s, e) => crashes.Add(e.ExceptionObject));
            // The back key press follows the tap at once, before a second tap could make it a
            // double tap.
            TapItem(songs, 0);
            Ui(() => phone.App.RootFrame.RaiseBackKeyPress());
            pivot = Shown<MusicPivotPage>(phone);
            LongListSelector artists = Named<LongListSelector>(pivot, "ArtistsListBox");
            Ui(() => ((Panel)Row(artists, Items(artists)[0])).Children[1].RaiseTap());
            ListBox artistSongs = Named<ListBox>(Shown<MusicArtistsPage>(phone), "ArtistsSongsListBox");
            Until(() => artistSongs.Items.Count == 3, "the artist's songs");
            TapItem(artistSongs, 0);
            Ui(() => phone.App.RootFrame.RaiseBackKeyPress());
            pivot = Shown<MusicPivotPage>(phone);
            LongListSelector all = Named<LongListSelector>(pivot, "SongsListBox");
            // In the songs list the row's second child is a panel, and its first child is what
            // gets tapped.
            Ui(() => ((Panel)((Panel)Row(all, Items(all)[0])).Children[1]).Children[0].RaiseTap());
            Ui(() => phone.App.RootFrame.RaiseBackKeyPress());
            Shown<MainPage>(phone);
            // Leaves time for anything the left pages still run after a tap to fail before the
            // crashes are checked.
            Thread.Sleep(1000);
            // Joined into one string so that a failure shows every collected exception in its
            // message.
            Assert.Equal("", Ui(() => string.Join(" | ", crashes)));
            phone.Close();
        }

        [Fact]
        public void ArtStreamFromTheEngineReadsFromItsStart()
        {
            // The engine hands art over as a string, two bytes a character
            string art = "\uD8FF\uE0FF\u1000";
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10 }, MediaComConverters.MSToByteArray(MediaComConverters.StringToMS(art)));
        }

        /// <summary>The items of a long list's groups, in order.</summary>
        private static XnaMusicItem[] Items(LongListSelector list)
        {
            // A list with no ItemsSource yet gives an empty array, so Until predicates can call
            // this before the list is filled; the groups are flattened in order.
            return list.ItemsSource == null ? new XnaMusicItem[0] : list.ItemsSource.Cast<IEnumerable>().SelectMany(g => g.Cast<XnaMusicItem>()).ToArray();
        }

        /// <summary>The long list's item template built for the item, as the row a finger taps.</summary>
        private static FrameworkElement Row(LongListSelector list, object item)
        {
            // Each call builds a new row from the template rather than finding the row on screen;
            // setting DataContext lets its bindings and tap handlers see the item.
            FrameworkElement row = (FrameworkElement)list.ItemTemplate.LoadContent();
            row.DataContext = item;
            return row;
        }

        /// <summary>Clicks the screen's button once the renderer command of the last click is done, as a user taps after seeing it.</summary>
        private static void Click(MusicSharingScreen screen, MusicSharingViewModel vm, string name)
        {
            BackgroundWorker worker = Worker(vm);
            Until(() =>
            {
                // Returning false makes Until try again; the click is sent inside the predicate,
                // so it goes out only once the worker is idle.
                if (worker.IsBusy)
                {
                    return false;
                }
                Named<Button>(screen, name).RaiseClick();
                return true;
            }, "the last renderer command done, to click " + name);
        }

        private static BackgroundWorker Worker(MusicSharingViewModel vm)
        {
            // Reads the private field dmrWorker by reflection, so renaming that field breaks these
            // helpers: GetField then gives null and GetValue throws.
            return (BackgroundWorker)typeof(MusicSharingViewModel).GetField("dmrWorker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(vm);
        }

        private static string Text(FrameworkElement page, string name)
        {
            return Ui(() => Named<TextBlock>(page, name).Text);
        }
    }
}
