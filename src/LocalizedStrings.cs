/*
 * Exposes one shared AppResources instance through a static property, created once with the class,
 * so every LocalizedStrings instance reads the same resources.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using DlnaApplication.L10n;

namespace DlnaApplication
{
    /// <summary>
    /// Provides access to string resources.
    /// </summary>
    public class LocalizedStrings
    {
        public LocalizedStrings()
        {
        }

        private static AppResources localizedResources = new AppResources();

        public static AppResources LocalizedResources { get { return localizedResources; } }
    }
}
