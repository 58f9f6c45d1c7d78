/*
 * Tests video browsing and playback on a renderer, and the order of video library loads.
 * BrowseAndPlay lists a personal video and a movie and plays the movie. It then pauses, seeks,
 * resumes and switches sharing off during a command, checking the renderer's state after each
 * step. The Press and Drag helpers raise control events and return false. Inside an Until
 * condition they therefore repeat the action on each poll until the renderer reports the wanted
 * state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DlnaApplication.ViewModel;
using DlnaApplication.Model;
using MediaSharing;
using Microsoft.Phone.Controls;
using PhoneHost;
using PhoneStandIn;
using Xunit;
using static DlnaApplication.Tests.PhoneSession;

namespace DlnaApplication.Tests
{
    public class VideosTests
    {
        [Fact]
        public void MovieListedUnderAllPlaysPausesAndSeeksOnTheRenderer()
        {
            // Going by the ids asserted below, Holiday is the personal video (VideoBase) and Big
            // Movie the movie (VideoBase + 1).
            string dir = PhoneMaker.Make((phone, folder) =>
            {
                phone.Renderers.Add(new RendererInfo { Udn = "uuid:tv-1", Name = "Kitchen TV" });
                phone.Videos.Add(new VideoInfo { Name = "Holiday", Kind = "Personal", Seconds = 20, Date = new DateTime(2012, 3, 1) });
                phone.Videos.Add(new VideoInfo { Name = "Big Movie", Kind = "Movie", Seconds = 30, Date = new DateTime(2012, 3, 2) });
            });
            Run(dir, typeof(VideosTests), "BrowseAndPlay");
        }

        public static void BrowseAndPlay()
        {
            Phone phone = Phone.Launch(null);
            MainPage main = Shown<MainPage>(phone);
            main = ConnectFromMainPage(phone);

            Tap(main, "videoTextBlock");
            Videos videos = Shown<Videos>(phone);
            ListBox all = Named<ListBox>(videos, "AllVideosListBox");
            ListBox personal = Named<ListBox>(videos, "PersonalVideosListBox");
            // Each list holds one video: the all-videos list only the movie, the personal list
            // only Holiday.
            Until(() => all.Items.Count == 1 && personal.Items.Count == 1, "the videos listed");
            uint movieId = PhoneFolder.VideoBase + 1;
            Assert.Equal(movieId, Ui(() => ((VideoItem)all.Items[0]).MediaId));
            Assert.Equal("Big Movie", Ui(() => ((VideoItem)all.Items[0]).Title));
            Assert.Equal(VideoType.Movie, Ui(() => ((VideoItem)all.Items[0]).VideoType));
            Assert.Equal(PhoneFolder.VideoBase, Ui(() => ((VideoItem)personal.Items[0]).MediaId));

            Ui(() => Named<Pivot>(videos, "VideoPivot").SelectedIndex = 1);
            TapItem(all, 0);
            VideoSharingScreen screen = Shown<VideoSharingScreen>(phone);
            Until(() => Renderers.State == (uint)RenderState.PLAYING && Renderers.ItemId == movieId, "the movie playing on the renderer");
            Assert.Equal(MediaType.Video, Renderers.ItemType);

            UserControl controls = Named<UserControl>(screen, "sharingControls");
            Image playPause = Named<Image>(controls, "imgPlayPause");
            // a press or drag while the app still talks to the renderer is let go, as on the phone: again until it takes
            Until(() => Renderers.State == (uint)RenderState.PAUSED || Press(controls, "btnPlay"), "the renderer paused");
            Until(() => Source(playPause).EndsWith("play_48x48.png"), "the play image");

            Slider slider = Named<Slider>(controls, "sldPlayTime");
            // 12000 ms is 12 s into the 30 s movie; the drag repeats until the renderer reports
            // that position.
            Until(() => Renderers.PositionMs == 12000 || Drag(slider, 12000), "the renderer at the seek target");
            VideoSharingViewModel vm = Ui(() => (VideoSharingViewModel)screen.DataContext);
            // VideoLength is in milliseconds: 30 s gives 30000, so after the seek the remaining
            // time is at most 30000 − 12000 = 18000.
            Assert.Equal(30000, Ui(() => vm.VideoLength));
            Until(() => vm.ElapsedTime >= 12000 && vm.RemainingTime <= 18000, "the elapsed and remaining time from the seek");

            // Resuming uses the same btnPlay button, and the image flips back to the pause icon.
            Until(() => Renderers.State == (uint)RenderState.PLAYING || Press(controls, "btnPlay"), "the renderer playing again");
            Until(() => Source(playPause).EndsWith("pause_48x48.png"), "the pause image");
            // Playback continues on from the seek target, so the position is not below 12000.
            Assert.True(Renderers.PositionMs >= 12000);

            // Sharing switched off right after a press, while the app still talks to the renderer: the renderer stops
            OneTurn(() => { Press(controls, "btnPlay"); vm.AllowSharing = false; }, "sharing off during a renderer command");
            Until(() => Renderers.State == (uint)RenderState.STOPPED, "the renderer stopped");
            phone.Close();
        }

        [Fact]
        public void VideosAddedCheckBeforeTheAllVideosListLoadsFindsNothingAdded()
        {
            Run(PhoneMaker.Make((phone, folder) =>
            {
                phone.Videos.Add(new VideoInfo { Name = "Holiday", Kind = "Personal", Seconds = 20, Date = new DateTime(2012, 3, 1) });
            }), typeof(VideosTests), "CheckAddedBeforeAllVideos");
        }

        public static void CheckAddedBeforeAllVideos()
        {
            Phone phone = Phone.Launch(null);
            Shown<MainPage>(phone);
            Until(() => DMR.Instance().CurrentSSID == "TestNet", "the engine to read the Wi-Fi network");
            // the Videos page's loader reads the personal videos; the all-videos list comes on a later timer tick
            VideoLibraryFast.GetInstance(VideoType.Personal).LoadMediaIds(false);
            // With only the personal ids loaded, CheckMediaAdded reports false for the one
            // personal video present.
            Assert.False(VideoLibraryFast.CheckMediaAdded());
            phone.Close();
        }

        /// <summary>
        /// Raises the named button's click and returns false, so an Until condition keeps pressing
        /// until its other clause holds.
        /// </summary>
        private static bool Press(FrameworkElement controls, string name)
        {
            ((Button)controls.FindName(name)).RaiseClick();
            return false;
        }

        /// <summary>
        /// Mimics a finger drag (manipulation start, new value, manipulation end) and returns false
        /// for use in Until conditions.
        /// </summary>
        private static bool Drag(Slider slider, double value)
        {
            slider.RaiseManipulationStarted(new ManipulationStartedEventArgs());
            slider.Value = value;
            slider.RaiseManipulationCompleted(new ManipulationCompletedEventArgs());
            return false;
        }

        /// <summary>
        /// Returns the image's source URI as text; the cast throws if the source is not a
        /// BitmapImage.
        /// </summary>
        private static string Source(Image image)
        {
            return ((BitmapImage)image.Source).UriSource.ToString();
        }
    }
}
