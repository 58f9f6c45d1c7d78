/*
 * Declares a view model class that holds no state, with only an empty parameterless constructor.
 */
using System.Windows.Controls;
using DlnaApplication.Model;
using DlnaApplication.Utils;
using DlnaApplication.View.Controls;

namespace DlnaApplication.ViewModel.Classes
{
    public class GroupsPivotViewModel
    {
        public GroupsPivotViewModel()
        {
        }
    }
}
