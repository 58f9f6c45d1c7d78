/*
 * Code-behind for a phone page whose constructor only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using DlnaApplication.ViewModel.Classes;

namespace DlnaApplication.View.Pages
{
    public partial class GroupItemsView : PhoneApplicationPage
    {
        #region Construction
        /// <summary>
        /// Constructor
        /// </summary>
        public GroupItemsView()
        {
            this.InitializeComponent();
        }
        #endregion
    }
}
