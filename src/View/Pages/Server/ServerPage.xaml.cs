/*
 * Lets the user choose which Wi-Fi networks allow media sharing. The page creates its
 * ServerViewModel on the first navigation, sets it as the DataContext and subscribes to its
 * property changes. When the view model raises "ShowError", the status text switches to a server
 * error, the system tray is shown, and a three-second timer later hides the progress note. A
 * toggle in the network list calls AddToList or deleteFromList on the view model, depending on the
 * switch's new state. ConnectionConverter turns a boolean into the localized "allowed" or
 * "disallowed" text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using DlnaApplication.ViewModel.Classes.Server;
using DlnaApplication.Model;
using DlnaApplication.Utils;
using Microsoft.Phone.Controls;
using DlnaApplication.ViewModel.Classes;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using DlnaApplication.L10n;
using System.Globalization;

namespace DlnaApplication.View.Pages.Server
{
    public class ConnectionConverter : IValueConverter
    {
        /// <summary>
        /// Both resource strings are read once, when the converter instance is created.
        /// </summary>
        private string allowedstr = AppResources.NwwpDLNAAdvancedScreenAllowedListItem2Text;
        private string disallowedstr = AppResources.NwwpDLNAAdvancedScreenDisallowedListItem2Text;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a boxed bool: null throws a NullReferenceException, and any
            // other type throws an InvalidCastException.
            Boolean allowed = (Boolean)value;
            if (allowed == true)
            {
                return allowedstr;
            }
            else
            {
                return disallowedstr;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Boolean allowed = (Boolean)value;
            if (allowed == true)
            {
                return allowedstr;
            }
            else
            {
                return disallowedstr;
            }
        }
    }

    public partial class ServerPage : DlnaPhoneApplicationPage
    {
        private ServerViewModel vm;
        private DispatcherTimer timer;

        public ServerPage()
        {
            InitializeComponent();
        }
       
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Depends on OnNavigatedTo having created vm. The view model drops disallowed networks
            // from the stored list here.
            vm.NavigatedFrom(e);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The view model is created only once, so it keeps its state and vm_PropertyChanged is
            // not subscribed again when the user navigates back to the page.
            if (vm == null)
            {
                vm = new ServerViewModel(this);
                this.DataContext = vm;
                vm.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(vm_PropertyChanged);
            }
            base.OnNavigatedTo(e);
        }

        private void DlnaPhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Depends on vm already existing from OnNavigatedTo.
            vm.onLoaded();
        }

        private void vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ShowError")
            {
                this.progressBar.Text = AppResources.NwwpDLNAStatusPaneServerErrorText;
                enableSysTray();
                // Each "ShowError" event creates a new timer. Each timer stops itself on its first
                // tick, so the note is hidden once, about three seconds after that error.
                timer = new DispatcherTimer();
                timer.Interval = new TimeSpan(0, 0, 3);
                timer.Tick += new EventHandler(timer_Tick);
                timer.Start(); 
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            ((DispatcherTimer)sender).Stop();
            // Stopping the sender makes the timer fire only once.
            disableProgressNote();
        }

        private void ToggleSwitch_Click(object sender, RoutedEventArgs e)
        {
            ToggleSwitch toggle = sender as ToggleSwitch;
            if (toggle != null)
            {
                ServerItem item = toggle.DataContext as ServerItem;
                // IsChecked already holds the new state when the click event runs, so true means
                // the user just switched this network on.
                if (toggle.IsChecked.Value == true)
                {
                    vm.AddToList(item);
                }
                else
                {
                    vm.deleteFromList(item);
                }
            }
        }
    }
}
