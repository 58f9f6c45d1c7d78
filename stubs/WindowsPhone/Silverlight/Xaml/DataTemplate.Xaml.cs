// Stand-in for Silverlight's DataTemplate.LoadContent: the template keeps its XAML and builds a new element tree
// from it on each call; events in it go to the page or control whose XAML declared the template.
using System;
using System.Windows.Markup;
using System.Xml.Linq;

namespace System.Windows
{
    public partial class DataTemplate
    {
        private XElement templateXaml;
        private object templateComponent;
        private object[] templateAncestors;

        /// <summary>Called by the XAML loader: the &lt;DataTemplate&gt; element, the root component, the elements around it.</summary>
        internal void SetXaml(XElement xaml, object component, object[] ancestors)
        {
            templateXaml = xaml;
            templateComponent = component;
            templateAncestors = ancestors;
        }

        public DependencyObject LoadContent()
        {
            if (templateXaml == null)
            {
                return null;
            }
            return XamlLoader.LoadTemplate(templateXaml, templateComponent, templateAncestors) as DependencyObject;
        }
    }
}
