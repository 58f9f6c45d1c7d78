/*
 * Shows a sharing indicator icon whose animation runs while the shared DMR sharing status is
 * SharingPending. The constructor subscribes to that status object's PropertyChanged event and
 * starts the animation at once if sharing is already pending. Later, each "Waiting" notification
 * re-reads the state to start or stop it. CleanReferences undoes the subscription, and a tap on
 * the image is raised as Tap.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using DlnaApplication.Model;

namespace DlnaApplication.View.Controls
{
    public partial class SharingIndicatorView : UserControl
    {
        #region Events
        public event EventHandler<SharingIndicatorEventArgs> Tap;
        #endregion

        public SharingIndicatorView()
        {
            InitializeComponent();

            if (DMR.instance != null)
            {
                DMR.instance.SharingStatus.PropertyChanged += new PropertyChangedEventHandler(SharingIndicator_PropertyChanged);
            }

            // Checks the state at construction because no "Waiting" notification may arrive if the
            // status is already pending.
            if (DMR.instance != null && DMR.instance.SharingStatus != null)
            {
                if (DMR.instance.SharingStatus.State == DMRSharingStatus.ShareState.SharingPending)
                {
                    IconAnimate.Begin();
                }
            }
        }

       /// <summary>
       /// Call this before discarding the control; otherwise the status object's handler list keeps
       /// a reference to this view. Removing a new delegate works because delegates compare equal
       /// by target and method.
       /// </summary>
       public void CleanReferences()
       {
           DMR.instance.SharingStatus.PropertyChanged -= new PropertyChangedEventHandler(SharingIndicator_PropertyChanged);
       }

        void SharingIndicator_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only "Waiting" is acted on, but the decision uses State, not the changed property's
            // value.
            if (e.PropertyName == "Waiting")
            {
                if (DMR.instance.SharingStatus.State == DMRSharingStatus.ShareState.SharingPending)
                {
                    IconAnimate.Begin();
                }
                else
                {
                    IconAnimate.Stop();
                }
            }
        }

        private void image1_Tap(object sender, GestureEventArgs e)
        {
            if (Tap != null)
                Tap(this, new SharingIndicatorEventArgs());
        }
    }
    public class SharingIndicatorEventArgs : EventArgs { }
}
