/*
 * Code-behind for the music artists page, passing navigation and tap gestures to a
 * MusicArtistsViewModel that does the work. Album play and open taps pass the tapped element's
 * XnaMusicItem. A song tap waits briefly to tell a single tap, which selects the song, from a
 * double tap, which quick-shares it. Leaving the page by Back drops the view model and bindings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using DlnaApplication.Model;
using System.Threading;
using DlnaApplication.View.Controls;
using System.Windows.Controls.Primitives;
using DlnaApplication.ViewModel.Classes;
using DlnaApplication.Utils;

namespace DlnaApplication
{
    public partial class MusicArtistsPage : DlnaPhoneApplicationPage
    {
        #region Fields
        private MusicArtistsViewModel model;
        private Boolean doubletap = false; 
        #endregion

        #region Constructor
        public MusicArtistsPage()
        {
            InitializeComponent();

            // Create a View Model Class 
            model = new MusicArtistsViewModel(this);

            // View is Responsibile for attaching Events
            sharingIndicator.DataContext = DMR.instance.SharingStatus;
        }
        #endregion

        #region Overriden Methods
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            model.ViewOnNavigatedTo(null, e);
            // initAlbum runs only on fresh navigation; coming back to the page keeps what was
            // already loaded.
            if (e.NavigationMode.Equals( NavigationMode.New))
                model.initAlbum();

        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            model.ViewOnNavigatedFrom(e);

            // Only a Back navigation tears down; model becomes null, which the delayed tap
            // callbacks check for.
            if (e.NavigationMode == NavigationMode.Back)
            {
                if (sharingIndicator != null)
                {
                    sharingIndicator.CleanReferences();
                    sharingIndicator.DataContext = null;
                }

                if (model != null)
                {
                    model.CleanReferences();
                    model = null;
                }
                DataContext = null;
            }
        }

        #endregion

        #region Events
        private void Ablums_Play_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The sender must be a Grid bound to an XnaMusicItem; the album grouping type is
            // passed with it.
            XnaMusicItem item = (XnaMusicItem)((Grid)sender).DataContext;
            model.SongSelected(item, MediaLibraryBase.LibType.AlbumMusic);
        }

        private void Album_Open_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
             XnaMusicItem item = (XnaMusicItem)((StackPanel)sender).DataContext;
             model.AlbumSelected(item);
        }

        private void Song_DoubleTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Read and cleared by the waiting thread started in Song_Tap.
            doubletap= true;
        }

        private void sharingIndicator_Tap(object sender, SharingIndicatorEventArgs e)
        {
            model.LaunchNowPlaying();
        }

        /// <summary>
        /// Starts a thread that sleeps 350 ms so a following DoubleTap event can set doubletap
        /// first. Then, on the UI thread through the dispatcher, a set flag is cleared and leads to
        /// QuickShare; otherwise the song is selected with LibType.Music.
        /// </summary>
        private void Song_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // wait for double tap sheduling
            XnaMusicItem clicked = (XnaMusicItem)(((StackPanel)sender).DataContext);
            new System.Threading.Thread(delegate()
            {
                try
                {
                    Thread.Sleep(350);
                }
                catch (ArgumentOutOfRangeException) { }
                finally
                {
                    // check doubletap
                    if (doubletap)
                    {
                        doubletap = false;
                        Dispatcher.BeginInvoke(() =>
                        {
                            // The page may have been left by Back during the wait, which leaves
                            // model null.
                            if (model != null)
                            {
                                model.QuickShare(clicked);
                            }
                        });
                    }
                    else 
                        Dispatcher.BeginInvoke(() =>
                        {
                            if (model != null)
                            {
                                model.SongSelected(clicked, MediaLibraryBase.LibType.Music);
                            }
                        });
                }
            }) { Name = "waiter" }.Start();

            
        } 
        #endregion

    }
}
