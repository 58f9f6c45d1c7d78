/*
 * Small icon that animates while the sharing status of DMR.instance is pending and raises its own
 * Tap event when the image is tapped. The constructor subscribes to the status's change
 * notifications and starts the animation if sharing is already pending. The owning page calls
 * CleanReferences when it leaves, so the status object stops holding on to this control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Input;

namespace DlnaApplication.View.Controls {
  public partial class SharingIndicatorSmallView : UserControl {
    public event EventHandler<SharingIndicatorEventArgs> Tap;

    public SharingIndicatorSmallView( ) {
      InitializeComponent( );
      if( Model.DMR.instance != null ) {
        Model.DMR.instance.SharingStatus.PropertyChanged += new PropertyChangedEventHandler( SharingIndicator_PropertyChanged );
      }
      if( Model.DMR.instance != null && Model.DMR.instance.SharingStatus != null ) {
        if( Model.DMR.instance.SharingStatus.State == Model.DMRSharingStatus.ShareState.SharingPending ) {
          IconAnimate.Begin( );
        }
      }
    }

    public void CleanReferences( ) {
      // A new delegate with the same target and method compares equal, so this removes the handler
      // added in the constructor.
      DlnaApplication.Model.DMR.instance.SharingStatus.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler( this.SharingIndicator_PropertyChanged );
    }

    private void SharingIndicator_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      //stopstart animation on pending
      if (e.PropertyName == "Waiting")
      {
        // Only "Waiting" notifications are acted on; the state is re-read, so pending starts the
        // animation and any other state stops it.
        if (Model.DMR.instance.SharingStatus.State == Model.DMRSharingStatus.ShareState.SharingPending)
        {
          IconAnimate.Begin();
        }
        else
        {
          IconAnimate.Stop();
        }
      }
    }

    /// <summary>
    /// Subscribers get empty arguments; only the fact of the tap is passed on.
    /// </summary>
    private void image1_Tap( object sender, GestureEventArgs e ) {
      // Raise tap event to calling view in the application
      if( Tap != null )
        Tap( this, new SharingIndicatorEventArgs( ) );
    }
  }
}
