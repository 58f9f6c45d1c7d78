// Stand-in for System.Windows.Markup.ContentPropertyAttribute of Silverlight for Windows Phone 7.1:
// names the property that the XAML children of an element go into (read by the XAML loader).
using System;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        private readonly string name;

        public ContentPropertyAttribute(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }
    }
}
