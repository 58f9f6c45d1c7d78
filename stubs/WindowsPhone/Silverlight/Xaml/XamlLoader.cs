// Stand-in for the Silverlight for Windows Phone 7.1 XAML parser (behind Application.LoadComponent and
// DataTemplate.LoadContent): builds an element tree from XAML by reflection.
// - elements: default namespace (System.Windows, .Controls, .Controls.Primitives, .Media, .Media.Animation,
//   .Media.Imaging, .Shapes) and clr-namespace: prefixes, searched in all loaded assemblies;
// - children go into the [ContentProperty] (collection: Add; single: set); property elements <Type.Prop>;
// - attributes converted to the property type; attached properties through static SetXxx(element, value);
// - x:Name sets Name and is registered on the root (FrameworkElement.RegisterName); x:Key keys resources;
// - events wired to the root component's handlers by name; {StaticResource k}; {Binding ...} kept with
//   SetBinding on dependency properties (dropped on others);
// - a DataTemplate keeps its XAML and builds it on LoadContent.
// Properties the element classes do not have are ignored; unknown element types and missing handlers throw.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq.Expressions;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    /// <summary>
    /// Applies a XAML document to an object by reflection. LoadComponent parses the XML and hands
    /// the root element to Fill on the component. Fill takes resources first, then attributes, then
    /// child elements, and Create resolves and instantiates each child before filling it in turn.
    /// The ancestors stack serves resource lookup, and scope, the component or the first element
    /// created, collects x:Name entries in a weak table read by FindName. Resolved types are cached
    /// process-wide under a lock.
    /// </summary>
    public sealed class XamlLoader
    {
        private const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly string[] DefaultNamespaces = new string[]
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media",
            "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Shapes"
        };

        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        private static readonly ConditionalWeakTable<object, Dictionary<string, object>> nameScopes =
            new ConditionalWeakTable<object, Dictionary<string, object>>();

        private readonly object component;
        private readonly string source;
        private readonly List<object> ancestors;
        private object scope;

        private XamlLoader(object component, string source, IEnumerable<object> ancestors)
        {
            this.component = component;
            this.source = source;
            this.ancestors = new List<object>(ancestors ?? new object[0]);
        }

        #region Entry points

        /// <summary>Applies the root element of the XAML to component (its attributes and children).</summary>
        internal static void LoadComponent(object component, Stream xaml, string source)
        {
            XDocument document;
            try
            {
                document = XDocument.Load(xaml, LoadOptions.SetLineInfo);
            }
            catch (XmlException e)
            {
                throw new XamlParseException("XAML " + source + " is not well-formed: " + e.Message, e);
            }
            XamlLoader loader = new XamlLoader(component, source, null);
            loader.scope = component;
            loader.Fill(component, document.Root);
        }

        /// <summary>Builds the content of a &lt;DataTemplate&gt; element (a new name scope).</summary>
        internal static object LoadTemplate(XElement template, object component, object[] ancestors)
        {
            XamlLoader loader = new XamlLoader(component, "DataTemplate", ancestors);
            foreach (XElement child in template.Elements())
            {
                if (child.Name.LocalName.IndexOf('.') < 0)
                {
                    return loader.Create(child);
                }
            }
            return null;
        }

        /// <summary>The element named name in the XAML loaded onto root, or null (the generated code of App.xaml uses it).</summary>
        public static object FindName(object root, string name)
        {
            Dictionary<string, object> names;
            object found;
            if (root != null && name != null && nameScopes.TryGetValue(root, out names) && names.TryGetValue(name, out found))
            {
                return found;
            }
            return null;
        }

        #endregion

        #region Elements

        private object Create(XElement element)
        {
            Type type = ResolveType(element.Name);
            if (type == null)
            {
                throw Error(element, "unknown XAML element type '" + element.Name.LocalName + "' (namespace '"
                    + element.Name.NamespaceName + "')");
            }
            object instance;
            try
            {
                instance = Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                throw Error(element, "creating " + type.FullName + " failed: " + e.InnerException.Message, e.InnerException);
            }
            if (scope == null)
            {
                scope = instance;
            }
            Fill(instance, element);
            return instance;
        }

        /// <summary>Sets x:Name, the attributes and the children of element on target (a DataTemplate keeps its children as XAML).</summary>
        private void Fill(object target, XElement element)
        {
            string name = (string)element.Attribute(XName.Get("Name", XamlNs));
            if (!string.IsNullOrEmpty(name))
            {
                SetName(target, name);
            }
            DataTemplate template = target as DataTemplate;
            if (template != null)
            {
                template.SetXaml(element, component, ancestors.ToArray());
                return;
            }

            ancestors.Add(target);
            try
            {
                // Resources first, so that the element's own attributes can use them.
                foreach (XElement child in element.Elements())
                {
                    if (child.Name.LocalName.EndsWith(".Resources"))
                    {
                        SetPropertyElement(target, child);
                    }
                }
                foreach (XAttribute attribute in element.Attributes())
                {
                    SetAttribute(target, element, attribute);
                }
                foreach (XElement child in element.Elements())
                {
                    if (child.Name.LocalName.IndexOf('.') < 0)
                    {
                        AddContent(target, Create(child), child);
                    }
                    else if (!child.Name.LocalName.EndsWith(".Resources"))
                    {
                        SetPropertyElement(target, child);
                    }
                }
            }
            finally
            {
                ancestors.RemoveAt(ancestors.Count - 1);
            }
        }

        private void SetName(object target, string name)
        {
            PropertyInfo nameProperty = FindProperty(target.GetType(), "Name");
            if (nameProperty != null && nameProperty.CanWrite && nameProperty.PropertyType == typeof(string))
            {
                nameProperty.SetValue(target, name, null);
            }
            if (scope == null)
            {
                return;
            }
            nameScopes.GetOrCreateValue(scope)[name] = target;
            FrameworkElement root = scope as FrameworkElement;
            if (root != null)
            {
                root.RegisterName(name, target);
            }
        }

        /// <summary>Puts a child element into target's content property (or into target when it is a collection).</summary>
        private void AddContent(object target, object child, XElement childElement)
        {
            object[] attributes = target.GetType().GetCustomAttributes(typeof(ContentPropertyAttribute), true);
            if (attributes.Length > 0)
            {
                SetOrAdd(target, ((ContentPropertyAttribute)attributes[0]).Name, new object[] { child }, new XElement[] { childElement });
            }
            else if (IsCollection(target))
            {
                AddTo(target, child, childElement);
            }
        }

        /// <summary>&lt;Owner.Property&gt;: the children are set (single value) or added (collection property).</summary>
        private void SetPropertyElement(object target, XElement element)
        {
            string localName = element.Name.LocalName;
            int dot = localName.LastIndexOf('.');
            string property = localName.Substring(dot + 1);
            Type owner = ResolveType(XName.Get(localName.Substring(0, dot), element.Name.NamespaceName));

            List<object> values = new List<object>();
            List<XElement> elements = new List<XElement>();
            PropertyInfo info = FindProperty(target.GetType(), property);
            object collection = info != null && info.CanRead ? info.GetValue(target, null) : null;
            foreach (XElement child in element.Elements())
            {
                object value = Create(child);
                // Resources and collections are filled one by one, so that later children can use earlier ones.
                if (collection != null && IsCollection(collection) && !(info.CanWrite && info.PropertyType.IsInstanceOfType(value)))
                {
                    AddTo(collection, value, child);
                }
                else
                {
                    values.Add(value);
                    elements.Add(child);
                }
            }
            if (values.Count == 0)
            {
                return;
            }
            if (owner != null && !owner.IsInstanceOfType(target) && SetAttached(target, owner, property, values[values.Count - 1]))
            {
                return;
            }
            SetOrAdd(target, property, values.ToArray(), elements.ToArray());
        }

        /// <summary>Sets the property to the value, or adds the values to the collection the property holds.</summary>
        private void SetOrAdd(object target, string property, object[] values, XElement[] elements)
        {
            PropertyInfo info = FindProperty(target.GetType(), property);
            if (info == null)
            {
                return;
            }
            object current = info.CanRead ? info.GetValue(target, null) : null;
            for (int i = 0; i < values.Length; i++)
            {
                if (info.CanWrite && (values[i] == null || info.PropertyType.IsInstanceOfType(values[i])))
                {
                    SetValue(target, property, values[i]);
                }
                else if (current != null && IsCollection(current))
                {
                    AddTo(current, values[i], elements[i]);
                }
            }
        }

        private static bool IsCollection(object value)
        {
            return value is IList || value is IDictionary;
        }

        /// <summary>Adds to a list, or to a dictionary under x:Key (else x:Name).</summary>
        private static void AddTo(object collection, object item, XElement element)
        {
            IDictionary dictionary = collection as IDictionary;
            if (dictionary != null)
            {
                string key = (string)element.Attribute(XName.Get("Key", XamlNs)) ?? (string)element.Attribute(XName.Get("Name", XamlNs));
                if (key != null)
                {
                    // A repeated key overwrites the earlier entry, and an item with neither x:Key
                    // nor x:Name is dropped silently; Silverlight rejects both in a resource
                    // dictionary.
                    dictionary[key] = item;
                }
                return;
            }
            ((IList)collection).Add(item);
        }

        #endregion

        #region Attributes

        private void SetAttribute(object target, XElement element, XAttribute attribute)
        {
            if (attribute.IsNamespaceDeclaration)
            {
                return;
            }
            string ns = attribute.Name.NamespaceName;
            string localName = attribute.Name.LocalName;
            int dot = localName.IndexOf('.');
            if (ns.Length == 0 && dot < 0)
            {
                SetMember(target, localName, attribute.Value, element);
            }
            else if (dot > 0 && (ns.Length == 0 || ns.StartsWith("clr-namespace:")))
            {
                // An attached property: Owner.Property (the owner in the default namespace or a clr-namespace: prefix).
                Type owner = ResolveType(XName.Get(localName.Substring(0, dot), ns.Length == 0 ? element.GetDefaultNamespace().NamespaceName : ns));
                SetAttachedString(target, owner, localName.Substring(dot + 1), attribute.Value, element);
            }
            // x:Name was set first; x:Key, x:Class, d:, mc: ... are not properties.
        }

        private void SetAttachedString(object target, Type owner, string property, string text, XElement element)
        {
            if (owner == null)
            {
                return;
            }
            object value = Evaluate(text, element);
            if (value == Unset.Value)
            {
                return;
            }
            if (value is Binding)
            {
                SetBinding(target, owner, property, (Binding)value);
                return;
            }
            if (!SetAttached(target, owner, property, value) && owner.IsInstanceOfType(target))
            {
                SetMember(target, property, text, element);
            }
        }

        /// <summary>Calls owner.SetProperty(target, value) or target.SetValue(owner.PropertyProperty, value).</summary>
        private bool SetAttached(object target, Type owner, string property, object value)
        {
            foreach (MethodInfo method in owner.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy))
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (method.Name == "Set" + property && parameters.Length == 2 && parameters[0].ParameterType.IsInstanceOfType(target))
                {
                    object converted;
                    if (TryConvert(value, parameters[1].ParameterType, out converted))
                    {
                        method.Invoke(null, new object[] { target, converted });
                    }
                    return true;
                }
            }
            DependencyProperty dp = FindDependencyProperty(owner, property);
            return dp != null && SetDependencyValue(target, dp, value);
        }

        /// <summary>An attribute: an event (wired to the component) or a property (converted from text or a markup extension).</summary>
        private void SetMember(object target, string name, string text, XElement element)
        {
            EventInfo info = FindEvent(target.GetType(), name);
            if (info != null)
            {
                WireEvent(target, info, text, element);
                return;
            }
            object value = Evaluate(text, element);
            if (value == Unset.Value)
            {
                return;
            }
            if (value is Binding)
            {
                SetBinding(target, target.GetType(), name, (Binding)value);
                return;
            }
            SetValue(target, name, value);
        }

        /// <summary>Sets a CLR property (or else the dependency property) of that name; nothing when neither exists
        /// or the value does not convert.</summary>
        private void SetValue(object target, string name, object value)
        {
            PropertyInfo info = FindProperty(target.GetType(), name);
            if (info != null && info.CanWrite)
            {
                object converted;
                if (TryConvert(value, info.PropertyType, out converted))
                {
                    try
                    {
                        info.SetValue(target, converted, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        throw new XamlParseException("XAML " + source + ": setting " + target.GetType().Name + "." + name
                            + " failed: " + e.InnerException.Message, e.InnerException);
                    }
                }
                return;
            }
            DependencyProperty dp = FindDependencyProperty(target.GetType(), name);
            if (dp != null)
            {
                SetDependencyValue(target, dp, value);
            }
        }

        private static bool SetDependencyValue(object target, DependencyProperty dp, object value)
        {
            DependencyObject d = target as DependencyObject;
            object converted;
            if (d != null && TryConvert(value, dp.PropertyType, out converted))
            {
                d.SetValue(dp, converted);
            }
            return d != null;
        }

        private static void SetBinding(object target, Type owner, string name, Binding binding)
        {
            DependencyProperty dp = FindDependencyProperty(owner, name);
            DependencyObject d = target as DependencyObject;
            if (dp != null && d != null)
            {
                d.SetBindingCore(dp, binding);
            }
        }

        /// <summary>The static field (or property) NameProperty of the type or a base.</summary>
        private static DependencyProperty FindDependencyProperty(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name + "Property", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return field.GetValue(null) as DependencyProperty;
                }
                PropertyInfo property = t.GetProperty(name + "Property", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (property != null)
                {
                    return property.GetValue(null, null) as DependencyProperty;
                }
            }
            return null;
        }

        /// <summary>The most derived public instance property of that name (a "new" property hides its base).</summary>
        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (PropertyInfo property in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (property.Name == name && property.GetIndexParameters().Length == 0)
                    {
                        return property;
                    }
                }
            }
            return null;
        }

        /// <summary>The most derived public event of that name (a "new" event hides its base).</summary>
        private static EventInfo FindEvent(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                EventInfo info = t.GetEvent(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    return info;
                }
            }
            return null;
        }

        #endregion

        #region Events

        /// <summary>Subscribes the component's method named handlerName (any accessibility) to the event.</summary>
        private void WireEvent(object target, EventInfo info, string handlerName, XElement element)
        {
            MethodInfo handler = null;
            for (Type t = component == null ? null : component.GetType(); t != null && handler == null; t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(AnyInstance))
                {
                    if (method.Name == handlerName && method.GetParameters().Length == 2)
                    {
                        handler = method;
                        break;
                    }
                }
            }
            if (handler == null)
            {
                throw Error(element, "no handler " + handlerName + "(object, EventArgs) on "
                    + (component == null ? "(no component)" : component.GetType().FullName) + " for event " + info.Name);
            }
            Type delegateType = info.EventHandlerType;
            Delegate d = Delegate.CreateDelegate(delegateType, component, handler, false);
            if (d == null)
            {
                // A handler taking a more derived argument type than the event passes is accepted
                // through casts that fail only when the event fires. Silverlight rejects such a
                // handler at load.
                d = Wrap(delegateType, handler, element);
            }
            info.GetAddMethod(true).Invoke(target, new object[] { d });
        }

        /// <summary>A delegate of the event's type that calls handler with its arguments cast to the handler's parameter types.</summary>
        private Delegate Wrap(Type delegateType, MethodInfo handler, XElement element)
        {
            try
            {
                ParameterInfo[] eventParameters = delegateType.GetMethod("Invoke").GetParameters();
                ParameterInfo[] handlerParameters = handler.GetParameters();
                ParameterExpression[] parameters = new ParameterExpression[eventParameters.Length];
                Expression[] arguments = new Expression[handlerParameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    parameters[i] = Expression.Parameter(eventParameters[i].ParameterType, eventParameters[i].Name);
                    arguments[i] = Expression.Convert(parameters[i], handlerParameters[i].ParameterType);
                }
                Expression call = Expression.Call(Expression.Constant(component), handler, arguments);
                return Expression.Lambda(delegateType, call, parameters).Compile();
            }
            catch (Exception e)
            {
                throw Error(element, "handler " + handler.Name + " does not fit event type " + delegateType.Name, e);
            }
        }

        #endregion

        #region Markup extensions and resources

        private sealed class Unset
        {
            public static readonly Unset Value = new Unset();
        }

        /// <summary>The attribute text, or the value of its markup extension ({StaticResource}, {Binding}); Unset.Value when there is nothing to set.</summary>
        private object Evaluate(string text, XElement element)
        {
            // The XAML escape prefix {} is not recognised. "{}text" keeps its braces, and "{}{0}"
            // reads as an unknown extension and sets nothing.
            if (!text.StartsWith("{") || !text.EndsWith("}"))
            {
                return text;
            }
            string body = text.Substring(1, text.Length - 2).Trim();
            int space = body.IndexOfAny(new char[] { ' ', '\t', '\r', '\n' });
            string kind = space < 0 ? body : body.Substring(0, space);
            string arguments = space < 0 ? "" : body.Substring(space + 1).Trim();
            if (kind == "StaticResource")
            {
                object found;
                // A missing key leaves the property unset, whereas Silverlight throws a
                // XamlParseException for an unresolved StaticResource.
                return FindResource(arguments, out found) ? found : Unset.Value;
            }
            if (kind == "Binding")
            {
                return CreateBinding(arguments, element);
            }
            // Other extensions such as {x:Null} or {TemplateBinding} set nothing here, unlike
            // Silverlight, which honours them.
            return Unset.Value;
        }

        /// <summary>"Path, Name=value, Name={StaticResource k}, ..." set on a new Binding.</summary>
        private Binding CreateBinding(string arguments, XElement element)
        {
            Binding binding = new Binding();
            foreach (string argument in SplitArguments(arguments))
            {
                int equals = argument.IndexOf('=');
                int brace = argument.IndexOf('{');
                string name = "Path";
                string text = argument;
                if (equals > 0 && (brace < 0 || equals < brace))
                {
                    name = argument.Substring(0, equals).Trim();
                    text = argument.Substring(equals + 1).Trim();
                }
                object value = Evaluate(text, element);
                if (value != Unset.Value && !(value is Binding))
                {
                    SetValue(binding, name, value);
                }
            }
            return binding;
        }

        /// <summary>Splits "a, b={c, d}, e" at the commas outside braces.</summary>
        private static List<string> SplitArguments(string arguments)
        {
            List<string> parts = new List<string>();
            int depth = 0;
            int start = 0;
            for (int i = 0; i <= arguments.Length; i++)
            {
                char c = i < arguments.Length ? arguments[i] : ',';
                if (c == '{')
                {
                    depth++;
                }
                else if (c == '}')
                {
                    depth--;
                }
                else if (c == ',' && depth == 0)
                {
                    string part = arguments.Substring(start, i - start).Trim();
                    if (part.Length > 0)
                    {
                        parts.Add(part);
                    }
                    start = i + 1;
                }
            }
            return parts;
        }

        /// <summary>Looks the key up in the Resources of the elements around (innermost first), then in the application's.</summary>
        private bool FindResource(string key, out object value)
        {
            List<ResourceDictionary> dictionaries = new List<ResourceDictionary>();
            for (int i = ancestors.Count - 1; i >= 0; i--)
            {
                FrameworkElement element = ancestors[i] as FrameworkElement;
                if (element != null)
                {
                    dictionaries.Add(element.Resources);
                }
            }
            if (Application.Current != null)
            {
                dictionaries.Add(Application.Current.Resources);
            }
            foreach (ResourceDictionary dictionary in dictionaries)
            {
                if (dictionary.TryGetValue(key, out value))
                {
                    return true;
                }
            }
            value = null;
            return false;
        }

        #endregion

        #region Types

        /// <summary>The CLR type of a XAML element name (default namespace or clr-namespace:), or null.</summary>
        private static Type ResolveType(XName name)
        {
            string ns = name.NamespaceName;
            if (ns == PresentationNs)
            {
                foreach (string clr in DefaultNamespaces)
                {
                    Type type = FindType(clr + "." + name.LocalName);
                    if (type != null)
                    {
                        return type;
                    }
                }
                return null;
            }
            if (ns.StartsWith("clr-namespace:"))
            {
                string clr = ns.Substring("clr-namespace:".Length);
                int semicolon = clr.IndexOf(';');
                return FindType((semicolon < 0 ? clr : clr.Substring(0, semicolon)).Trim() + "." + name.LocalName);
            }
            return null;
        }

        /// <summary>The type of that name in the assemblies of this stand-in's load context first (a host may load the app more than once), then the rest.</summary>
        private static Type FindType(string fullName)
        {
            lock (types)
            {
                Type type;
                if (types.TryGetValue(fullName, out type))
                {
                    return type;
                }
                foreach (Assembly assembly in LoadedAssemblies())
                {
                    type = assembly.GetType(fullName, false);
                    if (type != null)
                    {
                        types[fullName] = type;
                        return type;
                    }
                }
                return null;
            }
        }

        private static IEnumerable<Assembly> LoadedAssemblies()
        {
            return AssemblyLoadContext.GetLoadContext(typeof(XamlLoader).Assembly).Assemblies.Concat(AppDomain.CurrentDomain.GetAssemblies());
        }

        #endregion

        #region Conversion

        /// <summary>value as type: as is when it fits, converted when it is text; false when it cannot be.</summary>
        private static bool TryConvert(object value, Type type, out object converted)
        {
            converted = value;
            if (value == null)
            {
                return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            }
            if (type.IsInstanceOfType(value))
            {
                return true;
            }
            string text = value as string;
            if (text == null)
            {
                return false;
            }
            try
            {
                // A conversion error is swallowed and the property keeps its value, whereas
                // Silverlight reports bad attribute text as a parse error.
                converted = ConvertString(text, Nullable.GetUnderlyingType(type) ?? type);
                return converted != null;
            }
            catch (Exception)
            {
                // Does not convert: nothing is set.
                return false;
            }
        }

        /// <summary>Text to the types the app's XAML sets; null when it does not convert.</summary>
        private static object ConvertString(string text, Type type)
        {
            if (type == typeof(object))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(double))
            {
                return text == "Auto" ? double.NaN : double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (type.IsPrimitive)
            {
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            if (type == typeof(Uri))
            {
                return new Uri(text, UriKind.RelativeOrAbsolute);
            }
            if (type == typeof(Color))
            {
                return Color.Parse(text);
            }
            if (type.IsAssignableFrom(typeof(SolidColorBrush)))
            {
                return new SolidColorBrush(Color.Parse(text));
            }
            if (type.IsAssignableFrom(typeof(BitmapImage)))
            {
                return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            }
            if (type == typeof(PropertyPath))
            {
                return new PropertyPath(text);
            }
            if (type == typeof(Duration))
            {
                // Only time spans parse here, so "Automatic" and "Forever", which Silverlight
                // accepts for a Duration, set nothing.
                return new Duration(TimeSpan.Parse(text, CultureInfo.InvariantCulture));
            }
            // Only Forever converts. Counts such as "3x" and durations return null and set
            // nothing, while Silverlight parses them.
            if (type == typeof(RepeatBehavior) && text == "Forever")
            {
                return RepeatBehavior.Forever;
            }
            if (type == typeof(Thickness))
            {
                double[] n = text.Split(',').Select(delegate(string part) { return double.Parse(part, CultureInfo.InvariantCulture); }).ToArray();
                // Two or three numbers index past the array, and TryConvert catches that, so
                // nothing is set. Silverlight accepts a two-number "left,top" form.
                return n.Length == 1 ? new Thickness(n[0]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(GridLength))
            {
                if (text == "Auto")
                {
                    return GridLength.Auto;
                }
                if (text.EndsWith("*"))
                {
                    return new GridLength(text.Length == 1 ? 1.0 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
                }
                return new GridLength(double.Parse(text, CultureInfo.InvariantCulture), GridUnitType.Pixel);
            }
            return null;
        }

        #endregion

        #region Resources of the app

        /// <summary>The embedded resource for "/Assembly;component/path", "Assembly;component/path" or "/path" (path compared
        /// without case), from the assembly named or else fallback (else Application.Current's assembly).</summary>
        internal static Stream OpenResource(Uri uri, Assembly fallback)
        {
            string path = uri.OriginalString.TrimStart('/');
            Assembly assembly = fallback;
            int component = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (component >= 0)
            {
                string assemblyName = path.Substring(0, component);
                path = path.Substring(component + ";component/".Length);
                foreach (Assembly loaded in LoadedAssemblies())
                {
                    if (string.Equals(loaded.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase))
                    {
                        assembly = loaded;
                        break;
                    }
                }
            }
            if (assembly == null && Application.Current != null)
            {
                assembly = Application.Current.GetType().Assembly;
            }
            if (assembly == null)
            {
                return null;
            }
            // Matches a manifest resource whose whole name equals the path, ignoring case.
            // Silverlight reads ";component/" URIs from the assembly's compiled g.resources
            // instead.
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (string.Equals(name, path, StringComparison.OrdinalIgnoreCase))
                {
                    return assembly.GetManifestResourceStream(name);
                }
            }
            return null;
        }

        #endregion

        private XamlParseException Error(XElement element, string message)
        {
            return Error(element, message, null);
        }

        private XamlParseException Error(XElement element, string message, Exception inner)
        {
            IXmlLineInfo line = element;
            string where = "XAML " + source + (line.HasLineInfo() ? " line " + line.LineNumber : "") + ": ";
            return new XamlParseException(where + message, inner);
        }
    }
}
