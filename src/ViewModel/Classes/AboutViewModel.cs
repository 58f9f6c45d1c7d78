/*
 * Backs the About page: the constructor writes the app version, read from the App element of
 * WMAppManifest.xml, into the page's version text. WebLauncher opens one of two fixed web pages in
 * the phone browser.
 */
using System;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Navigation;
using System.Xml;
using Microsoft.Phone.Tasks;

namespace DlnaApplication.ViewModel.Classes
{
    public class AboutViewModel : PageViewModel
    {

        public override void ViewOnNavigatedTo(IDictionary<string, string> args, NavigationEventArgs e)
        {
            base.ViewOnNavigatedTo(args, e);
        }  

        private About AboutPage
        {
            get
            {
                return (About)ParentPage;
            }
        }

        public enum WebURI
        {
            NokiaServiceTerms,
            NokiaPrivacy
        };

        private const string NokiaServiceTermsUri = "http://terms.example/privacy/services/terms/service";
        private const string NokiaPrivacyUri = "http://terms.example/privacy/policy";

        /// <summary>
        /// The AboutPage cast requires ParentPage to be an About page, or an InvalidCastException
        /// is thrown.
        /// </summary>
        public AboutViewModel(Page parent)
            : base(parent)
        {
            string version = null;

            version = AboutViewModel.GetAppAttribute("Version");
            AboutPage.VersionText.Text = L10n.AppResources.NwwpDLNAVersionText + " " + version; 

        }

        /// <summary>
        /// ReadToDescendant moves to the first App element. If there is none, the reader is not on
        /// a start element and a FormatException is thrown. If the attribute is absent,
        /// GetAttribute returns null.
        /// </summary>
        public static string GetAppAttribute(string attributeName)
        {
            XDocument xdoc = XDocument.Load("WMAppManifest.xml");
            if (xdoc != null)
            {
                using (XmlReader productXML = xdoc.CreateReader())
                {
                    // advance to the App node
                    productXML.ReadToDescendant("App");

                    if (!productXML.IsStartElement())
                    {
                        throw new FormatException("WMAppManifest.xml is missing.");
                    }
                    return productXML.GetAttribute(attributeName);
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Only the privacy value selects the policy URI. Any other enum value, including undefined
        /// ones, opens the service terms.
        /// </summary>
        public static void WebLauncher(WebURI type)
        {
            WebBrowserTask webBrowserTask = new WebBrowserTask();
            Uri uri;
            if (type == WebURI.NokiaPrivacy)
            {
                uri = new Uri(NokiaPrivacyUri);
            }
            else
            {
                uri = new Uri(NokiaServiceTermsUri);
            }

            webBrowserTask.Uri = uri;
            webBrowserTask.Show();
        }
    }
}
