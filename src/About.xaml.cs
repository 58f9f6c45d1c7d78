/*
 * Code-behind for the About page: it creates an AboutViewModel for itself, forwards navigation to
 * it, and has two tap handlers that open web pages through the model's static WebLauncher.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using DlnaApplication.L10n;
using System.Windows.Resources;
using DlnaApplication.ViewModel.Classes;


namespace DlnaApplication
{
    public partial class About : DlnaPhoneApplicationPage
    {
        AboutViewModel model;
        public About()
        {
            InitializeComponent();

            model = new AboutViewModel(this);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            model.ViewOnNavigatedTo(null, e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Only a back navigation removes this page for good, so only then are the model's
            // references cleaned and the page's links to it dropped; forward navigation keeps the
            // model for the return.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {

                model.CleanReferences();
                this.DataContext = null;
                model = null;
            }
        }

        #region click events
        private void TermsBlock_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            AboutViewModel.WebLauncher(AboutViewModel.WebURI.NokiaServiceTerms);
        }

        private void PrivacyBlock_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            AboutViewModel.WebLauncher(AboutViewModel.WebURI.NokiaPrivacy);
        }
        #endregion
    }
}
