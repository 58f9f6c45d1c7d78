// Stand-in for System.Windows.Markup.XamlParseException of Silverlight for Windows Phone 7.1:
// what the XAML loader throws for XAML it cannot build (malformed XML, unknown element type, missing handler).
using System;

namespace System.Windows.Markup
{
    public class XamlParseException : Exception
    {
        public XamlParseException(string message)
            : base(message)
        {
        }

        public XamlParseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
