/*
 * A user control that only loads its XAML layout and has no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using DlnaApplication.Utils;

namespace DlnaApplication.View.Pages
{
    public partial class SlideShowSharingView : UserControl
    {
        public SlideShowSharingView()
        {
            InitializeComponent();
        }
    }  
}
