/*
 * Holds the display name of a slideshow timeout.
 */
namespace DlnaApplication.ViewModel.Classes
{
    public class Timeout
    {
        public string Name
        {
            get; set;
        }
    }
}
