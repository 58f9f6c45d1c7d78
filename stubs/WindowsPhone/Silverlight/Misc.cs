// Stand-in for the rest of Silverlight's surface the app names: System.Windows.Shapes, System.Windows.Resources.StreamResourceInfo and System.Xml.XmlXapResolver (files of the XAP = files in the install folder).
using System;
using System.IO;
using System.Windows.Media;
using System.Xml;

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
    }

    public sealed class Rectangle : Shape
    {
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}

namespace System.Xml
{
    /// <summary>Resolves the XAP's files: relative paths are files of the install folder (the current directory).</summary>
    public class XmlXapResolver : XmlUrlResolver
    {
        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            if (baseUri == null && relativeUri != null && !Uri.IsWellFormedUriString(relativeUri, UriKind.Absolute))
            {
                return new Uri(Path.GetFullPath(relativeUri.TrimStart('/')));
            }
            return base.ResolveUri(baseUri, relativeUri);
        }
    }
}
