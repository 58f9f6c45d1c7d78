/*
 * Code-behind for a phone page with no logic of its own beyond loading its XAML content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace DlnaApplication.View.Pages
{
    public partial class GroupsPivotView : PhoneApplicationPage
    {
        #region Construction
        /// <summary>
        /// Constructor
        /// </summary>
        public GroupsPivotView()
        {
            this.InitializeComponent();
        }
        #endregion
    }
}
