/*
 * Phone page for naming a slideshow and choosing its timeout, with most of the work done in
 * SlideShowInfoViewModel. The page forwards Loaded, navigated-to and navigated-from to the view
 * model and reacts to two of its property changes: enabling the save button and focusing the name
 * box. On any navigation where AppUtils.MediaAddedCount is positive, it shows a status-bar notice
 * of how many items were added. A three-second DispatcherTimer hides that notice, and the shared
 * counters are reset. The application bar buttons are addressed by index: 0 is save and 1 is add
 * content.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Resources;
using DlnaApplication.L10n;
using DlnaApplication.Model;
using DlnaApplication.Utils;
using DlnaApplication.View.Controls;
using DlnaApplication.View.Controls.Slideshow;
using DlnaApplication.ViewModel.Classes;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Threading;

namespace DlnaApplication.View.Pages.Slideshow
{
    public partial class SlideShowInfoPage : DlnaPhoneApplicationPage
    {
        private SlideShowInfoViewModel vm;
        private DispatcherTimer timer;
        
        public SlideShowInfoPage()
        {
            InitializeComponent();
            // The view model receives the page itself.
            vm = new SlideShowInfoViewModel(this);
            // The indicator binds to the shared sharing status, not to the page's view model.
            this.sharingIndicator.DataContext = DMR.instance.SharingStatus;
            this.DataContext = vm;
            this.Loaded += new RoutedEventHandler(SlideShowInfoPage_Loaded);
            vm.PropertyChanged += new PropertyChangedEventHandler(vm_PropertyChanged);

            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).Text = AppResources.NwwpDLNASaveAppBarIconText;
            ((ApplicationBarIconButton)ApplicationBar.Buttons[1]).Text = AppResources.NwwpDLNAAddContentAppBarIconText;
        }

        /// <summary>
        /// Tracks the tap toggle in listPicker_Tap; it starts as true, so the first tap opens the
        /// picker.
        /// </summary>
        public bool isListPickerClosed = true;

        void vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Button 0 is the save button, so its enabled state mirrors vm.SaveButtonEnabled each
            // time that property changes.
            if (e.PropertyName == "SaveButtonEnabled")
            {
                if (vm.SaveButtonEnabled)
                {
                    ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = true;
                }
                else {
                    ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = false;
                }
            }

            if (e.PropertyName == "FocusText")
            {
                SlideshowName.Focus();
            }
        }

        void SlideShowInfoPage_Loaded(object sender, RoutedEventArgs e)
        {
            vm.ViewLoaded();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Only a New navigation hands the query string to the view model; back navigations
            // just refresh the contents list.
            if (e.NavigationMode == NavigationMode.New)
            {
                // Initial opening
                vm.ViewOnNavigatedTo(this.NavigationContext.QueryString, e);
            }
            else
            {
                // Returning after edit after add
                this.contents.RefreshUI();
            }

            // The resource text is filled by plain string replacement: every "2" character becomes
            // the count, so a count of 5 turns each "2" into "5". "Slideshow_name" is then
            // replaced by the stored name.
            if (AppUtils.MediaAddedCount > 0)
            {
                // Alert the user to new items
                this.progressBar.Text = AppResources.NwwpDLNA2addedStatusBarText.Replace("2", AppUtils.MediaAddedCount.ToString())
                    .Replace("Slideshow_name", AppUtils.SlideShowName);
                this.progressBar.IsVisible = true;
                this.progressBar.IsIndeterminate = false;

                enableSysTray();

                // A new timer is created for each notice; its tick stops that timer so the notice
                // hides once, three seconds later.
                timer = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 3) };
                timer.Tick += new EventHandler(timer_Tick);
                timer.Start();

                //reset
                AppUtils.MediaAddedCount = 0;
                // Resetting the counters here keeps the notice from reappearing on a later
                // navigation to this page.
                AppUtils.SlideShowName = "";
            }
        }

        void timer_Tick(object sender, EventArgs e)
        {
            ((DispatcherTimer)sender).Stop();
            this.progressBar.IsVisible = false;

            disableProgressNote();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            vm.ViewOnNavigatedFrom(e);
        }

        private void sharingIndicator_Tap(object sender, SharingIndicatorEventArgs e)
        {
        }

        private void Save_Click(object sender, EventArgs e)
        {
            // The picker's selected index is cast directly to Timeout, so the picker's item order
            // must match the enum's values.
            vm.saveSlideShow(SlideshowName.Text, (SlideShowDatabase.Timeout)this.listPicker.SelectedIndex);
        }

        private void add_Click(object sender, EventArgs e)
        {
            vm.AddContent();
        }

        private void SlideshowName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Passes the character count of the name, computed with LINQ Count over the string's
            // characters.
            vm.modifySave(((TextBox)sender).Text.Count());
        }

        /// <summary>
        /// Alternating taps flip isListPickerClosed. A tap while it is true opens the picker only
        /// if it is in Normal mode, then marks it open; the next tap just marks it closed without
        /// calling anything on the picker.
        /// </summary>
        private void listPicker_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var listPicker = (ListPicker)sender;
            if (isListPickerClosed)
            {
                if (listPicker.ListPickerMode == ListPickerMode.Normal)
                {
                    listPicker.Open();
                }

                isListPickerClosed = false;
            }
            else
            {
                isListPickerClosed = true;
            }
        }
    }
}
