/*
 * Shows the help page's title and body text, both taken from the localized AppResources strings.
 */
using DlnaApplication.L10n;

namespace DlnaApplication
{
    public partial class Help : DlnaPhoneApplicationPage
    {
        public Help()
        {
            InitializeComponent();

            HelpTitle.Text = AppResources.NwwpDLNAHelpBodyTitleText;
            HelpText.Text = AppResources.NwwpDLNAHelpText;
        }
    }
}
