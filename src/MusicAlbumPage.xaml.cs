/*
 * Shows the songs of an album or playlist and passes the user's actions to a MusicAlbumViewModel
 * created in the constructor. On a new navigation it reads type, Title and, for playlists, Index
 * from the query string and initialises the model. Leaving by Back detaches the sharing indicator
 * and the model and then drops them. A single tap on a song starts a background thread that waits
 * 350 ms. If a double-tap handler set the doubletap flag during that wait, the song is
 * quick-shared; otherwise it is selected, and both calls run back on the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Threading;
using DlnaApplication.ViewModel.Interfaces;
using DlnaApplication.Model;
using DlnaApplication.ViewModel.Classes;
using DlnaApplication.View.Controls;

namespace DlnaApplication {
  public partial class MusicAlbumPage : DlnaPhoneApplicationPage {

    // Model driving this page
    private MusicAlbumViewModel model;
    /// <summary>
    /// Set by either double-tap handler, then read and cleared by the waiting thread in Song_Tap to
    /// choose between quick share and selection.
    /// </summary>
    private bool doubletap;

    // Constructor
    public MusicAlbumPage( ) {
      this.InitializeComponent( );
      model = new MusicAlbumViewModel( this );
      sharingIndicator.DataContext = DMR.instance.SharingStatus;
    }

    protected override void OnNavigatedTo( NavigationEventArgs e ) {
      base.OnNavigatedTo( e );
      model.ViewOnNavigatedTo( null, e );
      // Only a fresh navigation initialises the album, so coming back keeps the model's content.
      // Example: type=Playlist&Title=X&Index=3 gives initAlbum("Playlist","X","3"); any other type
      // passes "-1" and needs no Index key.
      if( e.NavigationMode.Equals( NavigationMode.New ) ) {
        string type = NavigationContext.QueryString[ "type" ];
        string Title = NavigationContext.QueryString[ "Title" ];
        model.initAlbum( type, Title, type.Equals( "Playlist" ) ? NavigationContext.QueryString[ "Index" ] : "-1" );
      }
    }

    protected override void OnNavigatedFrom( NavigationEventArgs e ) {
      base.OnNavigatedFrom( e );
      model.ViewOnNavigatedFrom( e );
      // Forward navigation keeps the model alive; only Back tears it down.
      if( e.NavigationMode == NavigationMode.Back ) {
        if( null != sharingIndicator ) {
          sharingIndicator.CleanReferences( );
          sharingIndicator.DataContext = null;
        }
        if( null != model ) {
          model.CleanReferences( );
          // With model null, dispatcher callbacks still pending from Song_Tap do nothing.
          model = null;
        }
        DataContext  = null;
      }
    }

    private void Ablums_Play_Tap( object sender, GestureEventArgs e ) {
      XnaMusicItem item = ( XnaMusicItem )( ( StackPanel )sender ).DataContext;
      model.playAlbum( item );
    }

    private void Song_Tap( object sender, GestureEventArgs e ) {
      //put 350 ms sleep in here, that shoud detect if the stream is double tapped or not
      XnaMusicItem clicked = ( XnaMusicItem )( ( StackPanel )sender ).DataContext;

      //start sleep, and check after that, if we have had the doubletap event or not
      System.Threading.Thread thr = new Thread( new ThreadStart( delegate {
        try {
          Thread.Sleep(350);
        } catch( System.ArgumentOutOfRangeException ) {
        } finally {
          // Clearing the flag makes the next tap start undecided.
          if( doubletap ) {
            doubletap = false;
            Dispatcher.BeginInvoke( delegate {
              if( null != model ) {
                model.QuickShare( clicked );
              }
            } );
          } else {
            Dispatcher.BeginInvoke( delegate {
              if( null != model ) {
                model.SongSelected( clicked );
              }
            } );
          }
        }
      } ) );
      thr.Name = "waiter";
      thr.Start( );
    }

    //enter Nowplayingpage
    private void sharingIndicator_Tap( object sender, SharingIndicatorEventArgs e ) {
      model.LaunchNowPlaying( );
    }

    /// <summary>
    /// The grid and the song both set the same flag, so a double tap on either turns the pending
    /// tap into a quick share.
    /// </summary>
    private void grid_DoubleTap( object sender, GestureEventArgs e ) {
      doubletap = true;
    }

    private void song_DoubleTap( object sender, GestureEventArgs e ) {
      doubletap = true;
    }
  }
}
