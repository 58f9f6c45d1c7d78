/*
 * Shows one slideshow's contents on its page and plays that slideshow on the connected renderer.
 * On navigation the slideshow id is resolved from the page arguments and handed to the page's
 * contents control. PlaySlideShow starts playback of the slideshow's mixed media library. Unless
 * the slideshow's interval is zero, a dispatcher timer then advances the renderer playlist until
 * it reaches the last item. _id and _count link these steps, and Dispose stops the timer and
 * releases the database.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using DlnaApplication.Model;
using DlnaApplication.View.Controls.Slideshow;
using DlnaApplication.View.Pages.Slideshow;

namespace DlnaApplication.ViewModel.Classes
{
    public class SlideShowContentsViewModel : MediaListViewModel, IDisposable
    {
        /// <summary>
        /// Database owned by this view model, disposed in Dispose(bool).
        /// </summary>
        private readonly SlideShowDatabase _model;
        private uint _id;
        private DispatcherTimer _timer;
        /// <summary>
        /// Item count of the library last started by PlaySlideShow, which tells TimerTick where the
        /// last item is.
        /// </summary>
        private int _count;

        // The seconds of each SlideShowDatabase.Timeout; Manual does not advance
        private static readonly int[] TimeoutSeconds = { 0, 5, 10, 20, 60 };

        public SlideShowContentsViewModel(Page parent) : base(parent)
        {
            _model = new SlideShowDatabase();
        }

        public uint Id
        {
            get
            {
                return _id;
            }
        }

        new private SlideShowContentsPage ParentPage
        {
            get
            {
                return (SlideShowContentsPage) base.ParentPage;
            }
        }

        public override void ViewOnNavigatedTo(IDictionary<string, string> args, NavigationEventArgs e)
        {
            base.ViewOnNavigatedTo(args, e);

            // When the argument is missing or does not parse, the first slideshow in the database
            // is used, and First() throws if there is none.
            if (args.ContainsKey("slideshowId"))
            {
                string id = args["slideshowId"];

                if (UInt32.TryParse(id, out _id))
                {
                    SlideShows show = _model.GetSlideShow(_id);
                    // The title is set only on the parsed path, so the fallback id leaves the page
                    // name unchanged.
                    ParentPage.SlideShowName.Text = show.SlideShowName.ToUpper(CultureInfo.CurrentCulture);
                }
                else
                {
                    // デバッグ用の引数無しでページに遷移したとき
                    _id = _model.GetAllSlideShows().First().SlideShowId;
                }
            }
            else
            {
                // デバッグ用の引数無しでページに遷移したとき
                _id = _model.GetAllSlideShows().First().SlideShowId;
            }

            ParentPage.contents.SetValue(SlideShowEditableContents.SlideShowIdProperty, _id);
        }

        /// <summary>
        /// Plays the slideshow on the renderer from its first item, advancing at its interval.
        /// </summary>
        public void PlaySlideShow()
        {
            MediaShareMediaLibrary library = _model.GetMixedMediaLibraryForSlideShow(_id);
            // Nothing happens when the library is empty or the renderer connection check fails, so
            // an earlier timer keeps running.
            if (library.Count > 0 && mydmr.CheckConnectionState())
            {
                if (_timer != null)
                {
                    // Stops the previous slideshow's timer before a new one replaces it.
                    _timer.Stop();
                }
                _count = library.Count;
                mydmr.Playlist.Play((MediaSharing.MediaType)library[0].MediaType, library, library[0].MediaId);

                // SlideShowTimeout indexes the table directly, so index 2 gives a 10 second
                // interval and index 0 gives 0, which starts no timer. An index of 5 or more
                // throws.
                int seconds = TimeoutSeconds[_model.GetSlideShow(_id).SlideShowTimeout];
                if (seconds > 0)
                {
                    _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
                    _timer.Tick += new EventHandler(TimerTick);
                    _timer.Start();
                }
            }
        }

        private void TimerTick(object sender, EventArgs e)
        {
            mydmr.Playlist.PlayNext();
            // With 4 items, the timer stops once the renderer reports index 3, after the last item
            // has been requested.
            if (mydmr.Playlist.GetRendererPlaylistIndex() >= _count - 1)
            {
                _timer.Stop();
            }
        }

        public override void ViewOnNavigatedFrom(NavigationEventArgs e)
        {
            DeHighlightCurrentSharedItem();
            base.ViewOnNavigatedFrom(e);
        }

        public override void ViewLoaded()
        {
            /*
             * わざと無しにする。
             * 初期化時にコレクションを与えると、ロードの邪魔になる。
             */
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected override MediaLibraryBase.LibType ActiveMediaLibraryType()
        {
            return MediaLibraryBase.LibType.Mixed;
        }

        protected override MediaLibraryBase ActiveMediaLibrary()
        {
            return null;
        }

        protected override MediaLibraryBase MediaLibrary(MediaLibraryBase.LibType type)
        {
            return null;
        }
        protected override void DeHighlightCurrentSharedItem()
        {
            MediaItemBase lastSharedItem = GetLastSharedItem(mydmr.SharingStatus.LastSuccessfullyShared);
            if (lastSharedItem != null)
            {
                lastSharedItem.IsBorderVisible = false;
            }
        }
        /// <summary>
        /// Returns the renderer's last successfully shared item and does not use the argument.
        /// </summary>
        protected override MediaItemBase GetLastSharedItem(MediaItemBase lastSharedItem)
        {
            return mydmr.SharingStatus.LastSuccessfullyShared;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only stopping is needed here, since the timer holds no other resources.
                if (_timer != null)
                {
                    _timer.Stop();
                }
                if (_model != null)
                {
                    _model.Dispose();
                }
            }
        }
    }
}
