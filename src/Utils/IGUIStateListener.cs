/*
 * Declares a listener told when a GUI state is left and when another is entered.
 */
using System.Windows;
using System.IO.IsolatedStorage;

namespace DlnaApplication.Utils
{
    public interface IGUIStateListener
    {
        void HandleTransitionFromState(object state);
        void HandleTransitionToState(object state);
    }
}
