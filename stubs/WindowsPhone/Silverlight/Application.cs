// Stand-in for Silverlight's Application and SilverlightHost (System.Windows.dll): the current application, its resources (with the phone's theme resources), root visual and events. LoadComponent/GetResourceStream are in Xaml/.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace System.Windows
{
    public partial class Application
    {
        private static Application current;

        private readonly SilverlightHost host = new SilverlightHost();
        private ResourceDictionary resources;

        public Application()
        {
            current = this;
            resources = new ResourceDictionary();
            AddThemeResources(resources);
        }

        public static Application Current
        {
            get { return current; }
        }

        /// <summary>The application's resources, starting with the phone's dark theme (the Phone* keys the app uses).</summary>
        public ResourceDictionary Resources
        {
            get { return resources; }
            set { resources = value; }
        }

        public UIElement RootVisual { get; set; }

        public SilverlightHost Host
        {
            get { return host; }
        }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Raises UnhandledException for an exception nobody caught (the dispatcher calls it).</summary>
        internal void RaiseUnhandledException(Exception exception)
        {
            EventHandler<ApplicationUnhandledExceptionEventArgs> handler = UnhandledException;
            if (handler != null)
            {
                handler(this, new ApplicationUnhandledExceptionEventArgs(exception, false));
            }
        }

        private static void AddThemeResources(ResourceDictionary r)
        {
            AddBrush(r, "PhoneAccent", Color.FromArgb(0xFF, 0x1B, 0xA1, 0xE2));
            AddBrush(r, "PhoneForeground", Colors.White);
            AddBrush(r, "PhoneBackground", Colors.Black);
            AddBrush(r, "PhoneChrome", Color.FromArgb(0xFF, 0x1F, 0x1F, 0x1F));
            AddBrush(r, "PhoneBorder", Color.FromArgb(0xBF, 0xFF, 0xFF, 0xFF));
            AddBrush(r, "PhoneTextBox", Color.FromArgb(0xBF, 0xFF, 0xFF, 0xFF));
            r["PhoneFontFamilyNormal"] = new FontFamily("Segoe WP");
            r["PhoneFontSizeNormal"] = 20.0;
            r["PhoneFontSizeMediumLarge"] = 25.333;
            string[] styles = new string[]
            {
                "PhoneTextNormalStyle", "PhoneTextSubtleStyle", "PhoneTextLargeStyle", "PhoneTextExtraLargeStyle", "PhoneTextTitle1Style"
            };
            foreach (string style in styles)
            {
                r[style] = new Style();
            }
        }

        private static void AddBrush(ResourceDictionary r, string name, Color color)
        {
            r[name + "Brush"] = new SolidColorBrush(color);
        }
    }
}

namespace System.Windows.Interop
{
    /// <summary>The plug-in host: only its Content (the phone screen, 480 x 800 portrait).</summary>
    public sealed class SilverlightHost
    {
        private readonly Content content = new Content();

        public Content Content
        {
            get { return content; }
        }
    }

    public sealed class Content
    {
        public Content()
        {
            ActualWidth = 480;
            ActualHeight = 800;
        }

        /// <summary>The screen width (settable by the host).</summary>
        public double ActualWidth { get; set; }

        /// <summary>The screen height (settable by the host).</summary>
        public double ActualHeight { get; set; }
    }
}
