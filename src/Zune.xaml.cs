/*
 * A page shown while a sync runs. It listens to DMR events and goes back on its own once a
 * SyncState change reports that sync is no longer active. Pressing back first clears the back
 * stack, so the back press has no earlier page in history to return to.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.ComponentModel;
using Microsoft.Phone.Controls;
using DlnaApplication.Model;

namespace DlnaApplication
{
    public partial class Zune : DlnaPhoneApplicationPage
    {
        private DMR dmr;
        public Zune()
        {
            InitializeComponent();
            dmr = DMR.Instance();
            // The handler is detached only when sync ends. Removing it through a new delegate
            // instance works because delegates compare equal by target and method.
            dmr.EventHandler += new DMREventHandler(DMREventHandler);

            dmr.SharingStatus.State = DMRSharingStatus.ShareState.NotSharing; //We need to set this to false as there is no way to stop the sending...
        }

        private void DMREventHandler(DMREvent dmrEvent, PropertyChangedEventArgs args)
        {
            if ((args.PropertyName == "SyncState") && !DMR.instance.SyncActive) //Sharingf is over
            {
                dmr.EventHandler -= new DMREventHandler(DMREventHandler);
                NavigationService.GoBack();
            }
        }

        /// <summary>
        /// These empty overrides do not call their base implementations.
        /// </summary>
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {

        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {

        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            bool done = false;
            // The loop makes at most one removal attempt per back-stack entry counted at the
            // start. With three entries it removes up to three, stopping early on
            // InvalidOperationException.
            int count = (App.Current as App).RootFrame.BackStack.Count();
            int i = 0;

            while (!(done) && i++ < count)
            {
                try
                {
                    (App.Current as App).RootFrame.RemoveBackEntry();
                }
                catch (InvalidOperationException) //This is thrown when we try to remove the last backentry from the Backstack.
                {
                    done = true;
                }
            }

            base.OnBackKeyPress(e);
        }

        protected override void enableSysTray()
        {

        }

        private void image1_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            
        }

    }
}
