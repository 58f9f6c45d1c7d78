using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using DlnaApplication.Model;

namespace DlnaApplication {
  // Provides the data members for the MediaIDEventArgs class;
  public class MediaIDEventArgs : EventArgs {
    // Gets and sets the media item.
    public MediaShareMediaItem Media { get; set; }
  }

  // Provides the data members for the MediaDragStartEventArgs class;
  public class MediaDragStartEventArgs : EventArgs {
    // Gets and sets the media item.
    public MediaShareMediaItem Media { get; set; }

    public Point Origin { get; set; }
  }

  ///<summary>
  /// Provides the data members for the MediaDragEventArgs class;
  ///</summary>
  public class MediaDragEventArgs : EventArgs {
    public MediaShareMediaItem Media { get; set; }

    public Point Origin { get; set; }
    public ManipulationDelta Delta { get; set; }
    public ManipulationDelta Cumulative { get; set; }
  }

  ///<summary>
  /// Provides the data members for the MediaDragEndEventArgs class;
  ///</summary>
  public class MediaDragEndEventArgs : EventArgs {
    public MediaShareMediaItem Media { get; set; }

    public Point Origin { get; set; }
    public ManipulationDelta Total { get; set; }
  }

  public partial class AnimatedListBoxView : UserControl {

    public event EventHandler<MediaIDEventArgs> ImageTapped;
    public event EventHandler<MediaDragStartEventArgs> ImageDragStart;
    public event EventHandler<MediaDragEventArgs> ImageDragDelta;
    public event EventHandler<MediaDragEndEventArgs> ImageDragEnd;

    // Location where the current drag started
    private Point dragStart;

    // Instance holder for returning Media from touch beginning with drag listener
    private MediaShareMediaItem media;

    // Constructor
    public AnimatedListBoxView( ) {
      InitializeComponent();

      // Initial capture location for dragging start
      dragStart = new Point();
    }

    private void Image_Tap( object sender, System.Windows.RoutedEventArgs e ) {
      MediaShareMediaItem image = (MediaShareMediaItem)((Image)sender).DataContext;

      // Raise an event that signals we have a selected media item
      if (ImageTapped != null)
        ImageTapped(this, new MediaIDEventArgs { Media = image });
    }

    private void Image_ManipulationStarted( object sender, ManipulationStartedEventArgs e ) {
      media = (MediaShareMediaItem)((Image)sender).DataContext;
    }

    private void Image_ManipulationDelta( object sender, ManipulationDeltaEventArgs e ) {
      if( media != null ) {
        MediaShareMediaItem image = (MediaShareMediaItem)((Image)sender).DataContext;
        MediaDragEventArgs listenerArgs = new MediaDragEventArgs();
        listenerArgs.Media = image;
        // Delta events report the point saved at drag start, not the origin of this event.
        listenerArgs.Origin = dragStart;
        listenerArgs.Cumulative = e.CumulativeManipulation;
        listenerArgs.Delta = e.DeltaManipulation;
        if (ImageDragDelta != null)
          ImageDragDelta(this, listenerArgs);
      }
    }

    private void Image_ManipulationCompleted( object sender, ManipulationCompletedEventArgs e ) {
      if( media != null ) {
        MediaShareMediaItem image = (MediaShareMediaItem)((Image)sender).DataContext;
        MediaDragEndEventArgs listenerArgs = new MediaDragEndEventArgs();
        listenerArgs.Media = image;
        // The end event reports the origin of this manipulation itself, not dragStart.
        listenerArgs.Origin = e.ManipulationOrigin;
        listenerArgs.Total = e.TotalManipulation;
        if (ImageDragEnd != null)
          ImageDragEnd(this, listenerArgs);
        // Clearing media ends the drag. Later deltas are ignored until a manipulation starts on an
        // image again.
        media = null;
      }
    }

    private void ScrollViewer_ManipulationStarted( object sender, ManipulationStartedEventArgs e ) {
      if( media != null ) {
        // This relies on the image's ManipulationStarted having set media first. dragStart changes
        // only here, so delta events reuse the last start point.
        dragStart.X = e.ManipulationOrigin.X;
        dragStart.Y = e.ManipulationOrigin.Y;

        MediaDragStartEventArgs listenerArgs = new MediaDragStartEventArgs();
        listenerArgs.Media = media;
        // Moves the origin so the thumbnail is centered on the touch point. For example, a touch
        // at (100, 80) with a 40×20 thumbnail gives (80, 70).
        listenerArgs.Origin = new Point(dragStart.X - media.Thumbnail.Width/2, dragStart.Y - media.Thumbnail.Height/2);
        if (ImageDragStart != null)
          ImageDragStart(this, listenerArgs);
      }
    }
  }
}
