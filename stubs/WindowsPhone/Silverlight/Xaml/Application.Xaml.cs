// Stand-in for Silverlight's Application.LoadComponent and Application.GetResourceStream: the app's XAML and
// resources are embedded resources of its assembly, named by their path (see stubs/WindowsPhone/Xaml.targets).
using System;
using System.IO;
using System.Windows.Markup;
using System.Windows.Resources;

namespace System.Windows
{
    public partial class Application
    {
        /// <summary>Builds the XAML at resourceLocator ("/Assembly;component/path.xaml") onto component.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }
            if (resourceLocator == null)
            {
                throw new ArgumentNullException("resourceLocator");
            }
            Stream stream = XamlLoader.OpenResource(resourceLocator, component.GetType().Assembly);
            if (stream == null)
            {
                throw new XamlParseException("XAML resource not found: " + resourceLocator.OriginalString);
            }
            using (stream)
            {
                XamlLoader.LoadComponent(component, stream, resourceLocator.OriginalString);
            }
        }

        /// <summary>The embedded resource at uriResource, or null when there is none.</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            if (uriResource == null)
            {
                throw new ArgumentNullException("uriResource");
            }
            Stream stream = XamlLoader.OpenResource(uriResource, null);
            if (stream == null)
            {
                return null;
            }
            return new StreamResourceInfo(stream, null);
        }
    }
}
