/*
 * Code-behind for a user control that does nothing beyond loading its XAML content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using DlnaApplication.ViewModel.Classes;
using DlnaApplication.Model;
using Microsoft.Phone.Tasks;

namespace DlnaApplication.View.Pages
{
    public partial class PlaylistSharingView : UserControl
    {
        public PlaylistSharingView()
        {
            InitializeComponent();
        }
    }
}
