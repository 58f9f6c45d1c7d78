// Stand-in for Silverlight's Application and SilverlightHost (System.Windows.dll): the current application, its resources (with the phone's theme resources), root visual and events. LoadComponent/GetResourceStream are in Xaml/.
using System;
using System.Collections;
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
        private readonly List<object> lifetimeObjects = new List<object>();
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

        /// <summary>The application's resources, starting with the phone's dark theme (Phone*Brush, Phone*Color, PhoneFontFamily*, PhoneFontSize*, PhoneText*Style).</summary>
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

        public IList ApplicationLifetimeObjects
        {
            get { return lifetimeObjects; }
        }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public event StartupEventHandler Startup;

        public event EventHandler Exit;

        /// <summary>For the host: raises Startup.</summary>
        public void RaiseStartup()
        {
            StartupEventHandler handler = Startup;
            if (handler != null)
            {
                handler(this, new StartupEventArgs());
            }
        }

        /// <summary>For the host: raises Exit.</summary>
        public void RaiseExit()
        {
            EventHandler handler = Exit;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>Raises UnhandledException for an exception nobody caught (the dispatcher calls it); true when a handler set Handled.</summary>
        public bool RaiseUnhandledException(Exception exception)
        {
            EventHandler<ApplicationUnhandledExceptionEventArgs> handler = UnhandledException;
            if (handler == null)
            {
                return false;
            }
            ApplicationUnhandledExceptionEventArgs e = new ApplicationUnhandledExceptionEventArgs(exception, false);
            handler(this, e);
            return e.Handled;
        }

        private static void AddThemeResources(ResourceDictionary r)
        {
            Color accent = Color.FromArgb(0xFF, 0x1B, 0xA1, 0xE2);
            Color foreground = Colors.White;
            Color background = Colors.Black;
            Color chrome = Color.FromArgb(0xFF, 0x1F, 0x1F, 0x1F);
            Color subtle = Color.FromArgb(0x99, 0xFF, 0xFF, 0xFF);
            Color disabled = Color.FromArgb(0x66, 0xFF, 0xFF, 0xFF);
            Color inactive = Color.FromArgb(0x33, 0xFF, 0xFF, 0xFF);
            AddColor(r, "PhoneAccent", accent);
            AddColor(r, "PhoneForeground", foreground);
            AddColor(r, "PhoneBackground", background);
            AddColor(r, "PhoneContrastForeground", background);
            AddColor(r, "PhoneContrastBackground", foreground);
            AddColor(r, "PhoneChrome", chrome);
            AddColor(r, "PhoneSubtle", subtle);
            AddColor(r, "PhoneDisabled", disabled);
            AddColor(r, "PhoneInactive", inactive);
            AddColor(r, "PhoneBorder", Color.FromArgb(0xBF, 0xFF, 0xFF, 0xFF));
            AddColor(r, "PhoneTextBox", Color.FromArgb(0xBF, 0xFF, 0xFF, 0xFF));
            AddColor(r, "PhoneSemitransparent", Color.FromArgb(0xAA, 0x00, 0x00, 0x00));
            r["PhoneTransparentBrush"] = new SolidColorBrush(Colors.Transparent);

            r["PhoneFontFamilyNormal"] = new FontFamily("Segoe WP");
            r["PhoneFontFamilyLight"] = new FontFamily("Segoe WP Light");
            r["PhoneFontFamilySemiLight"] = new FontFamily("Segoe WP SemiLight");
            r["PhoneFontFamilySemiBold"] = new FontFamily("Segoe WP Semibold");
            r["PhoneFontSizeSmall"] = 18.667;
            r["PhoneFontSizeNormal"] = 20.0;
            r["PhoneFontSizeMedium"] = 22.667;
            r["PhoneFontSizeMediumLarge"] = 25.333;
            r["PhoneFontSizeLarge"] = 32.0;
            r["PhoneFontSizeExtraLarge"] = 42.667;
            r["PhoneFontSizeExtraExtraLarge"] = 72.0;
            r["PhoneFontSizeHuge"] = 186.667;

            r["PhoneHorizontalMargin"] = new Thickness(12, 0, 12, 0);
            r["PhoneVerticalMargin"] = new Thickness(0, 12, 0, 12);
            r["PhoneMargin"] = new Thickness(12);
            r["PhoneTouchTargetOverhang"] = new Thickness(12);

            string[] styles = new string[]
            {
                "PhoneTextNormalStyle", "PhoneTextSmallStyle", "PhoneTextSubtleStyle", "PhoneTextLargeStyle",
                "PhoneTextExtraLargeStyle", "PhoneTextGroupHeaderStyle", "PhoneTextTitle1Style", "PhoneTextTitle2Style",
                "PhoneTextTitle3Style", "PhoneTextAccentStyle", "PhoneTextContrastStyle", "PhoneTextHugeStyle"
            };
            foreach (string style in styles)
            {
                r[style] = new Style(typeof(TextBlock));
            }
        }

        private static void AddColor(ResourceDictionary r, string name, Color color)
        {
            r[name + "Color"] = color;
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

        public bool IsFullScreen { get; set; }
    }
}
