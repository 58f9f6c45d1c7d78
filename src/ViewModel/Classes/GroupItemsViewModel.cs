/*
 * Declares an empty view model class with only a parameterless constructor.
 */
using DlnaApplication.Model;

namespace DlnaApplication.ViewModel.Classes
{
    public class GroupItemsViewModel
    {
        public GroupItemsViewModel()
        {
        }       
    }
}
