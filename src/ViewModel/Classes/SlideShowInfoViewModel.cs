/*
 * Backs the page that creates or edits one slideshow record. On navigation it reads an optional
 * "slideshowId" argument. A parsable id loads the stored name and timeout into the page's controls
 * and switches to edit mode; a missing or unparsable id keeps create mode. The _creating flag and
 * _id carry that mode between calls: saveSlideShow creates a record once and then only updates it,
 * and AddContent navigates only after _id is non-zero. The media-library overrides supply no
 * library at all.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

using DlnaApplication.Model;
using DlnaApplication.View.Pages.Slideshow;
using DlnaApplication.View.Pages;
using DlnaApplication.Utils;
using DlnaApplication.L10n;

namespace DlnaApplication.ViewModel.Classes
{
    public class SlideShowInfoViewModel : MediaListViewModel, IDisposable
    {
        /// <summary>
        /// Stays 0 until a slideshow is loaded or created; a failed uint.TryParse also writes 0
        /// here, which keeps AddContent from navigating.
        /// </summary>
        private uint _id;
        private Boolean saveButtonEnabled;
        public bool SaveButtonEnabled
        {
            get
            {
                return saveButtonEnabled;
            }
            set
            {
                saveButtonEnabled = value;
                // Stores the value, then raises the change notification on the UI thread, posting
                // it through the dispatcher when the setter runs on another thread.
                if (HasPropertyChanged())
                {
                    if (IsDispatcherThread())
                    {
                        SendPropertyChangedEvent("SaveButtonEnabled");
                    }
                    else
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(delegate
                        {
                            SendPropertyChangedEvent("SaveButtonEnabled");
                        });
                    }
                }
            }
        }
        /// <summary>
        /// The getter always returns true and the setter ignores its value, so assigning this
        /// property only re-raises its change notification.
        /// </summary>
        public bool FocusText
        {
            get
            {
                return true;
            }
            set
            {
                if (HasPropertyChanged())
                {
                    if (IsDispatcherThread())
                    {
                        SendPropertyChangedEvent("FocusText");
                    }
                    else
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(delegate
                        {
                            SendPropertyChangedEvent("FocusText");
                        });
                    }
                }
            }
        }
        private SlideShowInfoPage mainPage
        {
            get
            {
                return (SlideShowInfoPage)ParentPage;
            }
        }

        /// <summary>
        /// Starts true, so the page stays in create mode unless ViewOnNavigatedTo parses a
        /// slideshow id.
        /// </summary>
        private bool _creating = true;
        public SlideShowInfoViewModel(System.Windows.Controls.Page parent)
            : base(parent)
        {
            // List order matters: ViewOnNavigatedTo uses the stored timeout's numeric value as the
            // picker index, so entry n must match timeout value n.
            List<Timeout> timeouts = new List<Timeout>();
            timeouts.Add(new Timeout { Name = AppResources.NwwpDLNANewEditSlideShowProgressMDropDownItemText });
            timeouts.Add(new Timeout { Name = AppResources.NwwpDLNANewEditSlideShowProgress5DropDownItemText });
            timeouts.Add(new Timeout { Name = AppResources.NwwpDLNANewEditSlideShowProgress10DropDownItemText });
            timeouts.Add(new Timeout { Name = AppResources.NwwpDLNANewEditSlideShowProgress20DropDownItemText });
            timeouts.Add(new Timeout { Name = AppResources.NwwpDLNANewEditSlideShowProgress1DropDownItemText });

            // The constructor already goes through mainPage, whose cast requires the parent to be
            // a SlideShowInfoPage.
            mainPage.listPicker.ItemsSource = timeouts;
        }

        public override void ViewOnNavigatedTo(IDictionary<string, string> args, NavigationEventArgs e)
        {
            base.ViewOnNavigatedTo(args, e);

            // For example, "slideshowId"="7" loads record 7 in edit mode, while "abc" fails
            // TryParse and leaves the page creating a new slideshow.
            if (args.ContainsKey("slideshowId"))
            {
                String sid = args["slideshowId"];
                if (uint.TryParse(sid, out _id))
                {
                    SlideShowDatabase ssdb = new SlideShowDatabase();
                    SlideShows ss = ssdb.GetSlideShow(_id);

                    _creating = false;

                    mainPage.SlideshowName.Text = ss.SlideShowName;
                    // Casts the stored timeout to int to select the matching picker entry.
                    mainPage.listPicker.SelectedIndex = (int)ss.SlideShowTimeout;
                    mainPage.slideshowInfoTitle.Text = AppResources.NwwpDLNAEditSlideshowPageTitleText;
                    // Passes the loaded id to the page's contents control.
                    mainPage.contents.SlideShowId = _id;
                }
                else
                {
                    _creating = true;
                    mainPage.slideshowInfoTitle.Text = AppResources.NwwpDLNANewSlideshowPageTitleText;
                }
            }
            else
            {
                _creating = true;
                mainPage.slideshowInfoTitle.Text = AppResources.NwwpDLNANewSlideshowPageTitleText;
            }
        }

        public override void ViewOnNavigatedFrom(NavigationEventArgs e)
        {
            base.ViewOnNavigatedFrom(e);
        }

        public override void ViewLoaded()
        {
            // A new slideshow starts with Save disabled and a FocusText notification; an existing
            // one can be saved at once.
            if (_creating)
            {
                SaveButtonEnabled = false;
                FocusText = true;
            }
            else
            {
                SaveButtonEnabled = true;
            }
        }

        /// <summary>
        /// This page has no media library to browse, so both library lookups return null and the
        /// type reports Mixed.
        /// </summary>
        protected override MediaLibraryBase ActiveMediaLibrary()
        {
            return null;
        }

        protected override MediaLibraryBase MediaLibrary(MediaLibraryBase.LibType type)
        {
            return null;
        }

        protected override MediaLibraryBase.LibType ActiveMediaLibraryType()
        {
            return MediaLibraryBase.LibType.Mixed;
        }

        protected override void DeHighlightCurrentSharedItem()
        {
            // GetLastSharedItem ignores its argument and returns the renderer's last successfully
            // shared item, whose border is then hidden.
            MediaItemBase oldSelectedItem = GetLastSharedItem(mydmr.SharingStatus.LastSuccessfullyShared);

            if (oldSelectedItem != null)
            {
                oldSelectedItem.IsBorderVisible = false;
            }
        }

        protected override MediaItemBase GetLastSharedItem(MediaItemBase lastSharedItem)
        {
            return mydmr.SharingStatus.LastSuccessfullyShared;
        }
        
        public void saveSlideShow(String title, SlideShowDatabase.Timeout timeout)
        {
            // The title is trimmed first, so an empty or whitespace-only title saves nothing and
            // leaves focus unchanged.
            title = title.Trim();
            if (title.Length > 0)
            {
                SlideShowDatabase ssdb = new SlideShowDatabase();
                if (_creating)
                {
                    // Adopts the new record's id and switches to edit mode, so later saves update
                    // this record instead of creating another.
                    SlideShows ss = ssdb.CreateSlideShow(title, timeout);
                    _id = ss.SlideShowId;
                    mainPage.contents.SlideShowId = _id;
                    mainPage.slideshowInfoTitle.Text = AppResources.NwwpDLNAEditSlideshowPageTitleText;
                    _creating = false;
                }
                else
                {
                    ssdb.UpdateSlideShow(_id, title, timeout);
                }
                mainPage.Focus();
            }
        }

        internal void AddContent()
        {
            // Needs a saved or loaded slideshow; the id goes in the "slideshowid" query parameter
            // of the content-choice page.
            if (_id != 0)
            {
                 parentPage.NavigationService.Navigate(new Uri("/View/Pages/SlideShow/SlideShowContentChoice.xaml?slideshowid=" + _id, UriKind.Relative));
            }
        }

        /// <summary>
        /// A positive count enables Save and zero disables it; a negative count leaves the state
        /// unchanged.
        /// </summary>
        public void modifySave(int count)
        {
            if(count > 0)
            SaveButtonEnabled = true;
            if (count == 0)
                SaveButtonEnabled = false;
        }

        /// <summary>
        /// Holds nothing to release, so both dispose paths do no work beyond suppressing
        /// finalization.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
