/*
 * Declares what a page may call on its view model: methods named for navigating to and from the
 * page, for its loading and for media commands (two of which take a MediaShareMediaItem), plus
 * CleanReferences and four properties, of which only State cannot be set.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Navigation;
using DlnaApplication.Model;
using DlnaApplication.Utils;

namespace DlnaApplication.ViewModel.Interfaces
{
    /// <summary>
    /// What a page sees of its view model.
    /// </summary>
    public interface IPageViewModel
    {
        IGUIStateListener StateListener { get; set; }
        object State { get; }
        Page ParentPage { get; set; }
        bool InForeground { get; set; }

        void ViewOnNavigatedTo(IDictionary<string, string> args, NavigationEventArgs e);
        void ViewOnNavigatedFrom(NavigationEventArgs e);
        void ViewLoaded();
        void PlayContent(MediaShareMediaItem media);
        void StopContent();
        void PauseContent();
        void NewContentSelected(MediaShareMediaItem media);
        void NextContent();
        void PreviousContent();
        void CleanReferences();
    }
}
