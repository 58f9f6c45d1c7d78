/*
 * A user control that raises AcceptButtonTap when its accept button is tapped, passing itself as
 * sender and the original gesture arguments.
 */
namespace DlnaApplication
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class InvalidDriverPopup : UserControl
    {
        public event EventHandler AcceptButtonTap;

        public InvalidDriverPopup()
        {
            InitializeComponent();
        }

        private void AcceptButton_Tap(object sender, GestureEventArgs e)
        {
            // Without a subscriber the tap is ignored.
            if (this.AcceptButtonTap != null)
            {
                this.AcceptButtonTap(this, e);
            }
        }

 
    }
}
