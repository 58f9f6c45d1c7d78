/*
 * Runs the app's start page: it builds the view model and a code-built dialog popup, and starts
 * device setup in the background. On the first Loaded event a one-shot timer calls
 * dmrInterface.DMRInitialize off the UI thread. Its results come back through the Dispatcher to
 * show the first-run note, auto-connect and load recent items. If DMRInitialize throws a
 * COMException, the invalid driver screen is shown instead. The popup's parts are static so the
 * static Show can fill them, and its button handlers act on whichever caption Show put on each
 * button. Page changes go through NavigateTo, which first makes the system tray visible, and media
 * taps are split into single and double taps by a short-lived waiter thread that shares the
 * doubletap flag.
 */
using System;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using DlnaApplication.ViewModel.Classes;
using System.Windows.Media;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using DlnaApplication.Utils;
using DlnaApplication.L10n;
using DlnaApplication.Model;
using System.Linq;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using MediaSharing;

namespace DlnaApplication
{
    public partial class MainPage : DlnaPhoneApplicationPage
    {

        #region New Code

        private const string PhoneTextBoxBrush = "PhoneTextBoxBrush";
        private const string PhoneBorderThickness = "PhoneBorderThickness";
        private const string PhoneBorderBrush = "PhoneBorderBrush";
        private const string PhoneBackgroundBrush = "PhoneBackgroundBrush";
        /// <summary>
        /// Read by LoadDefaultUiData; when this key is absent from the application resources,
        /// fontSize keeps whatever value it already had.
        /// </summary>
        private const string PhoneFontSize = "PhoneFontSizeMediumLarge";

        /// <summary>
        /// Obtained from DMR.Instance(); SyncActive decides whether this page redirects away, and
        /// DMRInitialize is called from the timer callback.
        /// </summary>
        private DMR dmrInterface;
        /// <summary>
        /// Also the page's DataContext; navigation events, taps and test menu actions are forwarded
        /// to it.
        /// </summary>
        private PanoramaViewModel pvm;
        /// <summary>
        /// One-shot timer created on the first Loaded event; the callback disposes it and sets it
        /// to null once DMRInitialize returns without throwing.
        /// </summary>
        private Timer DMRInitTimer;
        /// <summary>
        /// Set by the timer callback when sync was active during initialization; OnNavigatedTo
        /// clears it and runs DoSetUpPopUp once the user comes back.
        /// </summary>
        private bool IsFromZuneCheck;

        /// <summary>
        /// Filled by LoadDefaultUiData, which the constructor calls before building the popup
        /// borders and text that read these values.
        /// </summary>
        private SolidColorBrush textColorBrush;
        private SolidColorBrush borderColorBrush;
        private SolidColorBrush backgroundColorBrush;
        private Thickness borderThickness;
        private double fontSize;

        /// <summary>
        /// Static so the static Show can reach the dialog parts; every MainPage construction
        /// replaces them, so Show fills the most recently built set.
        /// </summary>
        public static Popup popup;
        /// <summary>
        /// Loaded is raised each time the page is shown; this stays true only until the first
        /// Loaded, so initialization is started once.
        /// </summary>
        private bool IsFirstTimeCalled = true;
        /// <summary>
        /// Set to true by MediaItem_DoubleTap on the UI thread, then read and reset by the waiter
        /// thread started in MediaItem_Tap.
        /// </summary>
        private bool doubletap = false;
        public static TextBlock header;
        public static TextBlock text;
        public static Button buttonOne;
        public static Button buttonTwo;
        #endregion

        public MainPage()
        {
            InitializeComponent();
            dmrInterface = DMR.Instance();

            pvm = new PanoramaViewModel(this);
            DataContext = pvm;

            // Binds the indicator to the SharingStatus of the static DMR.instance field.
            this.sharingIndicator.DataContext = DlnaApplication.Model.DMR.instance.SharingStatus;

            #region Assorted UI stuff
            // remove menu Items from default Main_Page
            for (int i = this.ApplicationBar.MenuItems.Count - 1; i >= 0; i--)
            {
                // The loop runs from the last index down, so RemoveAt(i) only shifts items that
                // were already checked; items are matched by their Text against six fixed
                // captions.
                if (((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[i]).Text == "Bounce Recents"
                    || ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[i]).Text == "Start server"
                    || ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[i]).Text == "Create dummy slideshows"
                    || ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[i]).Text == "Stop server"
                    || ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[i]).Text == "Search"
                    || ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[i]).Text == "ConnectDMS")

                {
                    this.ApplicationBar.MenuItems.RemoveAt(i);
                }   // end if -------
            }   // end for iteration ------

            slideShowTextBlock.Visibility = Visibility.Collapsed; // command to keep "SlideShow" hidden for current version
            // Hidden until PhoneApplicationPage_Loaded sets it visible; the null background is
            // what GetPanoramaBackground later returns.
            DLNA_Panorama.Visibility = Visibility.Collapsed;
            DLNA_Panorama.Background = null;

          

            popup = new Popup();
            // Must run before the Border setup below, which reads the brushes and thickness this
            // call assigns.
            LoadDefaultUiData();
            popup.Opacity = 1;

            Border border = new Border();
            border.BorderThickness = this.borderThickness;
            border.BorderBrush = this.borderColorBrush;
            border.Background = this.backgroundColorBrush;

            // A transparent 480 by 800 panel stacked under the dialog border, so the popup's area
            // extends below the dialog.
            Border border1 = new System.Windows.Controls.Border();
            border1.Background = new SolidColorBrush(Colors.Transparent);
            border1.Width = 480;
            border1.Height = 800;

            StackPanel stackPanel1 = new StackPanel();
            stackPanel1.Orientation = System.Windows.Controls.Orientation.Vertical;

            stackPanel1.Children.Add(border);
            stackPanel1.Children.Add(border1);
            popup.Child = stackPanel1;


            StackPanel stackPanel = new StackPanel();
            StackPanel stackPanelButton = new StackPanel();
            stackPanelButton.Orientation = System.Windows.Controls.Orientation.Horizontal;
            stackPanelButton.Margin = new Thickness(18, 42, 18, 24);

            header = new TextBlock();
            header.FontWeight = FontWeights.Bold;
            header.FontSize = this.fontSize;
            header.Foreground = textColorBrush;
            header.TextAlignment = TextAlignment.Left;
            header.Margin = new Thickness(24, 54, 24, 18);
            stackPanel.Children.Add(header);

            text = new TextBlock();
            text.TextWrapping = TextWrapping.Wrap;
            text.FontWeight = FontWeights.Light;
            // Only an initial size; Show overwrites it with its textFontSize argument.
            text.FontSize = 23;
            text.Foreground = textColorBrush;
            text.TextAlignment = TextAlignment.Left;
            text.Margin = new System.Windows.Thickness(24, 0, 24, 0); 
            stackPanel.Children.Add(text);




            buttonOne = new System.Windows.Controls.Button();
            buttonOne.Width = 210;
            buttonOne.BorderBrush = textColorBrush;
            buttonOne.Foreground = textColorBrush;
            // Each button gets its own handler and then commonClick; handlers run in subscription
            // order, so a button reads its caption and navigates before CommonButton_Click closes
            // the popup.
            buttonOne.Click += ButtonOne_Click;

            buttonTwo = new System.Windows.Controls.Button();
            buttonTwo.Width = 210;
            buttonTwo.BorderBrush = textColorBrush;
            buttonTwo.Foreground = textColorBrush;
            buttonTwo.Click += ButtonTwo_Click;

            RoutedEventHandler commonClick = new RoutedEventHandler(CommonButton_Click);

            buttonOne.Click += commonClick;
            buttonTwo.Click += commonClick;

            stackPanelButton.Children.Add(buttonOne);
            stackPanelButton.Children.Add(buttonTwo);

            stackPanel.Children.Add(stackPanelButton);
            border.Child = stackPanel;

            // Added after the pruning loop, so these localized About and Help items are never
            // matched by it.
            ApplicationBarMenuItem ABS = new ApplicationBarMenuItem();
            ABS.Text = AppResources.NwwpDLNAMainPanoramaAboutMenuItemText;
            this.ApplicationBar.MenuItems.Add(ABS);
            ABS.Click += MenuItemAboutPage_Click;

            ApplicationBarMenuItem ABS1 = new ApplicationBarMenuItem();
            ABS1.Text = AppResources.NwwpDLNAMainPanoramaHelpMenuItemText;
            this.ApplicationBar.MenuItems.Add(ABS1);
            ABS1.Click += MenuItemHelpPage_Click;

            #endregion Assorted

                this.InvalidDriverPopup.AcceptButtonTap += InvalidDriverPopup_AcceptButtonTap;
        }

        protected override void OverrideAppNotificationBarColors()
        {
            pageSystemTrayOpacity = 0.5;
            base.OverrideAppNotificationBarColors();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            
            // While sync is active the page redirects without calling base.OnNavigatedTo or the
            // view model, so neither sees this visit.
            if (dmrInterface.SyncActive)
            {

                NavigateTo((new Uri("/Zune.xaml", UriKind.RelativeOrAbsolute)));

            }
            else
            {
                // True only when initialization finished while sync was active, which skipped
                // DoSetUpPopUp; it runs here on the first normal return.
                if (IsFromZuneCheck)
                {
                    IsFromZuneCheck = false;
                    DoSetUpPopUp();
                }
                base.OnNavigatedTo(e);
                pvm.ViewOnNavigatedTo(NavigationContext.QueryString, e);
            }

        
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            pvm.ViewOnNavigatedFrom(e);
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The first Loaded shows a loading status and starts initialization; later Loaded
            // events restore the app bar, reload recent items and hide the tray.
            if (IsFirstTimeCalled)
            {
                // Localize
                LayoutUpdated += MainPage_LayoutUpdated;
                progressBar.IsVisible = true;
                progressBar.Text = AppResources.NwwpDLNAstatuspaneloadingText;

                // Show the system tray so that the user can see what's happening
                SystemTray.SetIsVisible(this, true);

                // A due time of 0 with an Infinite period fires the callback once, at once, on a
                // thread-pool thread, keeping DMRInitialize off the UI thread.
                DMRInitTimer = new Timer(DMRInitTimerCallback, this, 0, System.Threading.Timeout.Infinite);

                IsFirstTimeCalled = false;
            }

            else
            {

                this.ApplicationBar.IsVisible = true;
                this.ApplicationBar.IsMenuEnabled = true;
                pvm.LoadRecentSharedItems();
                // Hide the system tray when the app's in control 
                SystemTray.SetIsVisible(this, false);
            }
            //Tile the Panorama
            DLNA_Panorama.Visibility = Visibility.Visible;
            OverrideAppNotificationBarColors();

        }

        private void DoSetUpPopUp()
        {
            // The "appactivate" setting marks that the first-run note was shown; the first call
            // shows it with Setup and Cancel and adds the key, so every later call only re-enables
            // the app bar.
            if (!IsolatedStorageSettings.ApplicationSettings.Contains("appactivate"))
            {
                // Button one gets the Setup caption, which ButtonOne_Click matches to open the
                // settings page; button two gets Cancel.
                Show(AppResources.NwwpDLNAFTUNoteTitleRawNotificationText, AppResources.NwwpDLNAFTUNoteBodyRawNotificationText, AppResources.NwwpDLNASetupButtonText, AppResources.NwwpDLNACancelButtonText, 200, 450, 20);

                IsolatedStorageSettings.ApplicationSettings.Add("appactivate", "true");
            }
            else
            {
                this.ApplicationBar.IsVisible = true;
                this.ApplicationBar.IsMenuEnabled = true;
            }
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Back closes an open popup and cancels the navigation, so the first press dismisses
            // the dialog rather than leaving the page.
            if (popup.IsOpen == true)
            {
                popup.IsOpen = false;
                e.Cancel = true;
                return;
            }
            base.OnBackKeyPress(e);
        }

        private void MainPage_LayoutUpdated(object sender, EventArgs e)
        {
            LayoutUpdated -= MainPage_LayoutUpdated;

            progressBar.IsVisible = false;

            SystemTray.SetIsVisible(this, false);
        }

        private void DMRInitTimerCallback(object obj)
        {
            try
            {
                // Runs on the timer thread; if it throws a COMException, the code after it is
                // skipped and the catch below takes over.
                dmrInterface.DMRInitialize();

                if (DMRInitTimer != null)
                {
                    DMRInitTimer.Dispose();
                    DMRInitTimer = null;
                }

                // Since these UI updates aren't part of this thread, invoke back on UI thread 
                if (!dmrInterface.SyncActive)
                {
                    // UI work has to run on the UI thread; the order is first-run note, then
                    // reconnecting to the last device, then loading recent items.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        DoSetUpPopUp();
                       dmrInterface.AutoConnectToLastDMR();
                        pvm.LoadRecentSharedItems();
                    });
                }
                else
                {
                    // Sync is active so the main page will need to wait until Zune unlocks it before it loads.
                    IsFromZuneCheck = true;
                }
            }
            // If this exception is triggered, it means the user doesn't have the proper 
            // driver installed - Inform the user!
            catch (System.Runtime.InteropServices.COMException)
            {
                // The outer BeginInvoke already runs on the UI thread; the inner one queues
                // ShowInvalidDriverScreen once more on the page's Dispatcher.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                            {
                                Dispatcher.BeginInvoke(() =>
                                {
                                    // Tell the user that the driver is no bueno
                                    ShowInvalidDriverScreen();
                                });
                            });
            }
        }

        /*
         * Shows the invalid driver popup
         */
        private void ShowInvalidDriverPopup(bool isVisible)
        {
            InvalidDriverPopup.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowInvalidDriverScreen()
        {
            // The app bar is hidden while InvalidDriverPopup is shown.
            ApplicationBar.IsVisible = false;
            ShowInvalidDriverPopup(true);
        }

        private void InvalidDriverPopup_AcceptButtonTap(object sender, EventArgs e)
        {
        }

        #region New Event Handlers
        private void Connection_Tap(object sender, RoutedEventArgs e)
        {
            try
            {
                // A UriFormatException is reported through DebugUtils instead of being thrown.
                NavigateTo(AppUtils.SettingsUri);
            }
            catch (UriFormatException UFE)
            {
                DebugUtils.DebugMessageBox(UFE.ToString());
            }
        }

        /// <summary>
        /// Tap handler for a recent media item; it waits 350 ms before choosing between a
        /// single-tap and a double-tap action.
        /// </summary>
        private void MediaItem_Tap(object sender, RoutedEventArgs e)
        {
            // Read before the worker starts, because DataContext can only be read on the UI
            // thread; the sender must be an Image holding a MediaItemBase.
            MediaItemBase tapped = (MediaItemBase)((Image)sender).DataContext;
            Thread worker = new Thread(() =>
            {
            try
            {
                try
                {
                    // Gives MediaItem_DoubleTap time to set doubletap; if a double tap arrives
                    // within 350 ms, the check below sees true.
                    Thread.Sleep(350);
                }
                catch (ArgumentNullException)
                {

                }


            }
            finally
            {
            // Check whether it was a double tap, calling QuickShare() or RecentItemSelected() respectively.
            if (doubletap)
            {
                // Reset so the next single tap is not taken as a double tap.
                doubletap = false;
                // View model actions run through Dispatcher because the worker thread cannot touch
                // UI objects.
                Dispatcher.BeginInvoke(() => { pvm.QuickShare(tapped); });
            }
            else
            {
                Dispatcher.BeginInvoke(() => { pvm.RecentItemSelected(tapped); });
            }

            }
            }) {Name = "waiter"};
            worker.Start();
        }

        private void BounceRecents_Click(object sender, EventArgs e)
        {
            pvm.BounceRecents();
        }

        private void videoTextBlock_Tap(object sender, GestureEventArgs e)
        {
            // The target page reads these query values; for example albumid=All selects every
            // album.
            NavigateTo((new Uri("/Videos.xaml?pivotIndex=0&albumid=All&videoid=0", UriKind.RelativeOrAbsolute)));
        }

        private void Album_Tap(object sender, GestureEventArgs e)
        {
            NavigateTo((new Uri("/Pictures.xaml?pivotIndex=0", UriKind.Relative)));
            // Navigate only queues the navigation, so timing starts before the Pictures page has
            // loaded.
            Performance.StartTiming("MainPage::Album_Tap",false);
        }

        private void music_Tap(object sender, GestureEventArgs e)
        {
            NavigateTo((new Uri("/MusicPivotPage.xaml?pivotIndex=0", UriKind.Relative)));
        }

        // For a large form showing
        public static void Show(string headerText, string textTobeDisplayed, string inputButtonOne, string inputButtonTwo, int textheight, int textWidth, int textFontSize)
        {
            
            // Uses the host content size, so the popup adapts to the current orientation.
            double width = Application.Current.Host.Content.ActualWidth;
            double height = Application.Current.Host.Content.ActualHeight;

            header.Text = headerText;
            text.Text = textTobeDisplayed;
            // Leaves room for the 24-pixel left and right margins; a width of 480 gives 480 - 48 =
            // 432.
            text.Width = width - (2 * 24);
            text.FontSize = (double)textFontSize;

            buttonOne.Content = inputButtonOne;
            buttonTwo.Content = inputButtonTwo;

            popup.Visibility = Visibility.Visible;
            popup.VerticalOffset = 0;
            popup.IsOpen = true;
            
            // Centers the 480-wide dialog: a width of 480 gives 0, and 800 in landscape gives 400
            // - 240 = 160.
            popup.HorizontalOffset = (width / 2) - (480 / 2);


        }

        private void LoadDefaultUiData()
        {
            ResourceDictionary current = Application.Current.Resources;
            // Each theme value falls back when its key is missing: white text, a 3-pixel border
            // and an empty background brush; the border brush is always black.
            this.textColorBrush = current.Contains("DlnaForegroundBrush") ? (SolidColorBrush)current["DlnaForegroundBrush"] : new SolidColorBrush(Colors.White);
            this.borderThickness = current.Contains(PhoneBorderThickness) ? (Thickness)current[PhoneBorderThickness] : new Thickness(3);
            this.borderColorBrush = new SolidColorBrush(Colors.Black);
            this.backgroundColorBrush = current.Contains("DlnaBackgroundBrush") ? (SolidColorBrush)current["DlnaBackgroundBrush"] : new SolidColorBrush();
            if (current.Contains(PhoneFontSize))
            {
                this.fontSize = (double)current[PhoneFontSize];
            }
        }

        private void ButtonOne_Click(object sender, System.Windows.RoutedEventArgs args)
        {
            // The action depends on the caption that Show gave the button; Setup raises the static
            // sharingInitiatedWithNoConnection flag before opening settings.
            if (string.Compare((string)buttonOne.Content, AppResources.NwwpDLNASetupButtonText) == 0)
            {
                PageViewModel.sharingInitiatedWithNoConnection = true;
                NavigateTo(AppUtils.SettingsUri);
            }
            if (string.Compare((string)buttonOne.Content, AppResources.NwwpDLNAOkButtonText) == 0)
            {
                string BackEvent=null;
                // BackStack is counted through LINQ; ElementAt(0) is the most recent entry, the
                // page directly behind.
                int val = this.NavigationService.BackStack.Count();

                if (val >= 1)
                {
                    BackEvent = this.NavigationService.BackStack.ElementAt(0).Source.ToString();
                    // If the page directly behind is /MainPage.xaml and the current source is one
                    // of the three sharing screens, one GoBack is enough and the method returns.
                    if (string.Compare(BackEvent, "/MainPage.xaml") == 0)
                    {
                        // The | operator evaluates all three comparisons; any one match is enough.
                        if ((string.Compare(this.NavigationService.CurrentSource.ToString(), "/SharePicture.xaml") == 0) |
                            (string.Compare(this.NavigationService.CurrentSource.ToString(), "/VideoSharingScreen.xaml") == 0) |
                            (string.Compare(this.NavigationService.CurrentSource.ToString(), "/MusicSharingScreen.xaml") == 0))
                        {
                            this.NavigationService.GoBack();
                            return;
                        }
                    }
                }

                // Check how many back stack entries there are, if more than 1 must have been from the file browser 
                if (val > 1)
                {
                    //Let it removeth ye olde back stacketh 
                    while ((this.NavigationService.BackStack.ElementAt(0).Source.ToString().Contains("/Device_list.xaml"))
                        || (this.NavigationService.BackStack.ElementAt(0).Source.ToString().Contains("/Settings.xaml")))
                    {
                        this.NavigationService.RemoveBackEntry();
                    }

                    // Check of the we are trying to share pictures or videos
                    // need a better way to check whether it was a quickshare or not
                    if ((string.Compare(this.NavigationService.CurrentSource.ToString(), "/SharePicture.xaml") == 0) |
                        (string.Compare(this.NavigationService.CurrentSource.ToString(), "/VideoSharingScreen.xaml") == 0) |
                        (string.Compare(this.NavigationService.CurrentSource.ToString(), "/MusicSharingScreen.xaml") == 0))
                    {

                        // Revert back to the previous page, apparently these won't get called automatically
                        this.NavigationService.GoBack();
                    }
                }
            }
        }

        private void ButtonTwo_Click(object sender, System.Windows.RoutedEventArgs args)
        {
            // The app bar is restored whatever the caption; with the first-run note this button
            // shows Cancel, so only CommonButton_Click acts after this.
            this.ApplicationBar.IsMenuEnabled = true;
            this.ApplicationBar.IsVisible = true;
            if (string.Compare((string)buttonTwo.Content, AppResources.NwwpDLNASetupButtonText) == 0)
            {
                NavigateTo(AppUtils.SettingsUri);
            }
        }

        private void CommonButton_Click(object sender, System.Windows.RoutedEventArgs args)
        {
            // Attempt to hide the popup with this global function. I wish all pages had a default pvm that they inherited that this popup could attach itself to 
            // and be a property of so this wasn't so hacky.

            popup.IsOpen = false;
        }

        private void MediaItem_DoubleTap(object sender, GestureEventArgs e)
        {
            // Read by the waiter thread from MediaItem_Tap within its 350 ms window.
            doubletap = true;
        }

        private void MenuItemAboutPage_Click(object sender, EventArgs e)
        {
            NavigateTo((new Uri("/About.xaml", UriKind.Relative)));
        }

        private void MenuItemHelpPage_Click(object sender, EventArgs e)
        {
            NavigateTo((new Uri("/Help.xaml", UriKind.Relative)));
        }

        public Brush GetPanoramaBackground()
        {
            // The constructor sets this to null.
            return DLNA_Panorama.Background;
        }

        #endregion
        #region Navigation handlers

        public void ShowSystemTrayForNavigationAway()
        {
            OverrideAppNotificationBarColors();

            // hack to allow the system tray to be shown in landscape, investigate why this
            // needs to happen and whether there is a better fix, WPT is set to off portrait
            // so the system tray is made landscape somewhere    
            SystemTray.SetOpacity(this, 0.99);

            // Show the system tray when we leave this page, otherwise it'll be hidden everywhere!
            SystemTray.SetIsVisible(this, true);
        }

        // this is the new navigate method
        public void NavigateTo(Uri uri)
        {
            // show the system tray when we navigate away
            ShowSystemTrayForNavigationAway();

            // navigate to the requested page
            this.NavigationService.Navigate(uri);
        }

        private void AppBar_StateChanged(object sender, ApplicationBarStateChangedEventArgs e)
        {
            ApplicationBar bar = (ApplicationBar)sender;
            // The bar is opaque while its menu is open and half transparent when the menu is
            // closed.
            bar.Opacity = e.IsMenuVisible ? 1.0 : 0.5;
        }

        #endregion

        private void slideshowTextBlock_Tap(object sender, GestureEventArgs e)
        {
            NavigateTo((new Uri("/View/Pages/Slideshow/SlideShowPage.xaml", UriKind.Relative)));
        }

        private void Test_start(object sender, EventArgs e)
        {
            // These test handlers only forward to the view model; test_connect is called on the
            // type, not on pvm.
            pvm.test_start();
        }

        private void Test_stop(object sender, EventArgs e)
        {
            pvm.test_stop();
        }

        private void Test_search(object sender, EventArgs e)
        {
            pvm.test_search();
        }

        private void Test_connect(object sender, EventArgs e)
        {
            PanoramaViewModel.test_connect();
        }


        /// <summary>
        /// Builds three slideshows: pictures only, videos only and both, with manual timing.
        /// </summary>
        private void Test(object sender, EventArgs e)
        {

            // Create some test slideshows
            SlideShowDatabase ssd = new SlideShowDatabase();

            var ss = ssd.CreateSlideShow("pictures only", SlideShowDatabase.Timeout.Manual);

            // Gets All Pictures
            String idsPics;

            // The ids arrive as one string through the out parameter and are converted to a uint
            // array.
            MediaComBridge.mediaShareInterface.GetZPhotoIds(0, out idsPics);
            uint[] photoIDs = MediaComConverters.StringToArrayUInt32(idsPics);

            // Items are numbered from 0 in each slideshow; in "all" the numbering continues from
            // the photos into the videos, so 3 photos and 2 videos get 0, 1, 2 and then 3, 4.
            uint order = 0;
            foreach (uint id in photoIDs)
            {
                // Add all the pictures to this slideshow, types are ignored because this could potentially fail (assert check ssd.AddMediaToSlideShow)
                // If this isn't media?
                ssd.AddMediatoSlideShow(ss.SlideShowId, id, (uint)MediaClass.Picture, order++);
            }

            ss = ssd.CreateSlideShow("video only", SlideShowDatabase.Timeout.Manual);

            // Gets All Videos
            String idsVids;
            MediaComBridge.mediaShareInterface.GetZVideoIds(VideoType.All, 0, out idsVids);
            uint[] videoIDs = MediaComConverters.StringToArrayUInt32(idsVids);

            order = 0;
            foreach (uint id in videoIDs)
            {
                ssd.AddMediatoSlideShow(ss.SlideShowId, id, (uint)MediaClass.Video, order++);
            }

            // Create a slideshow that has both

            ss = ssd.CreateSlideShow("all", SlideShowDatabase.Timeout.Manual);

            order = 0;
            foreach (uint id in photoIDs)
            {
                ssd.AddMediatoSlideShow(ss.SlideShowId, id, (uint)MediaClass.Picture, order++);
            }

            foreach (uint id in videoIDs)
            {
                ssd.AddMediatoSlideShow(ss.SlideShowId, id, (uint)MediaClass.Video, order++);
            }

            // Now play around with the correct functions 
            IQueryable<SlideShows> shows = ssd.GetAllSlideShows();
            // IQueryable results run only when enumerated; calling ToString on each element forces
            // every row to be read.
            foreach (SlideShows s in shows)
            {
                // Enumerates all the slideshows
                s.ToString();
            }

            // Queries the items of the slideshows with ids 1 and 2.
            IQueryable<SlideShowItems> items = ssd.GetMediaIDForSlideShow(1);
            IQueryable<SlideShowItems> noItems = ssd.GetMediaIDForSlideShow(2);
            foreach (SlideShowItems i in items)
            {
                i.ToString();
            }
  

        }

    }
}
