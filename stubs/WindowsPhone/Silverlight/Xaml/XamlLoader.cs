// Stand-in for the Silverlight for Windows Phone 7.1 XAML parser (behind Application.LoadComponent and
// DataTemplate.LoadContent): builds an element tree from XAML by reflection.
// - elements: default namespace (System.Windows, .Controls, .Controls.Primitives, .Media, .Media.Animation,
//   .Media.Imaging, .Shapes) and clr-namespace: prefixes, searched in all loaded assemblies;
// - children go into the [ContentProperty] (collection: Add; single: set); property elements <Type.Prop>;
// - attributes converted to the property type; attached properties through static SetXxx(element, value);
// - x:Name sets Name and is registered on the root (FrameworkElement.RegisterName); x:Key keys resources;
// - events wired to the root component's handlers by name; {StaticResource k}; {Binding ...} kept with
//   SetBinding (or in GetBindings when the property is not a dependency property); {x:Null};
// - a DataTemplate keeps its XAML and builds it on LoadContent (a ControlTemplate is not built).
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
using System.Xml;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public sealed class XamlLoader
    {
        /// <summary>The assemblies of this stand-in's load context first (a host may load the app more than once), then the rest.</summary>
        private static IEnumerable<Assembly> LoadedAssemblies()
        {
            return AssemblyLoadContext.GetLoadContext(typeof(XamlLoader).Assembly).Assemblies.Concat(AppDomain.CurrentDomain.GetAssemblies());
        }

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
        private static readonly ConditionalWeakTable<object, List<KeyValuePair<string, object>>> bindings =
            new ConditionalWeakTable<object, List<KeyValuePair<string, object>>>();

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

        /// <summary>For the stand-in's host and tests: the bindings set on properties that are not dependency properties
        /// (property name, Binding).</summary>
        public static IList<KeyValuePair<string, object>> GetBindings(object element)
        {
            List<KeyValuePair<string, object>> list;
            if (element != null && bindings.TryGetValue(element, out list))
            {
                return list.AsReadOnly();
            }
            return new KeyValuePair<string, object>[0];
        }

        /// <summary>The element named name in the XAML loaded onto root (or in the template content root), or null.</summary>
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
            Type type = ResolveType(element.Name, element);
            if (type == null)
            {
                throw Error(element, "unknown XAML element type '" + element.Name.LocalName + "' (namespace '"
                    + element.Name.NamespaceName + "')");
            }
            if (type == typeof(string) || type.IsPrimitive || type == typeof(decimal) || type == typeof(TimeSpan))
            {
                return ConvertString(element.Value.Trim(), type);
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
            catch (Exception e)
            {
                throw Error(element, "cannot create " + type.FullName + ": " + e.Message, e);
            }
            if (scope == null)
            {
                scope = instance;
            }
            Fill(instance, element);
            return instance;
        }

        /// <summary>DataTemplate (and ControlTemplate): content kept as XAML, built later. An ItemsPanelTemplate is built.</summary>
        private static bool IsTemplate(Type type)
        {
            return typeof(DataTemplate).IsAssignableFrom(type) || type.Name == "ControlTemplate";
        }

        /// <summary>Sets x:Name, the attributes and the children of element on target.</summary>
        private void Fill(object target, XElement element)
        {
            string name = (string)element.Attribute(XName.Get("Name", XamlNs));
            if (!string.IsNullOrEmpty(name))
            {
                SetName(target, name);
            }

            bool template = IsTemplate(target.GetType());
            if (template)
            {
                DataTemplate dataTemplate = target as DataTemplate;
                if (dataTemplate != null)
                {
                    List<object> around = new List<object>(ancestors);
                    dataTemplate.SetXaml(element, component, around.ToArray());
                }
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
                if (template)
                {
                    return;
                }
                bool hasElements = false;
                foreach (XElement child in element.Elements())
                {
                    hasElements = true;
                    if (child.Name.LocalName.IndexOf('.') >= 0)
                    {
                        if (!child.Name.LocalName.EndsWith(".Resources"))
                        {
                            SetPropertyElement(target, child);
                        }
                    }
                    else
                    {
                        AddContent(target, Create(child), child);
                    }
                }
                if (!hasElements && element.Value.Trim().Length > 0)
                {
                    string content = ContentPropertyName(target.GetType());
                    if (content != null)
                    {
                        SetValue(target, content, element.Value.Trim());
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
            MethodInfo register = scope.GetType().GetMethod("RegisterName", new Type[] { typeof(string), typeof(object) });
            if (register != null)
            {
                register.Invoke(scope, new object[] { name, target });
            }
        }

        /// <summary>Puts a child element into target's content property (or into target when it is a collection).</summary>
        private void AddContent(object target, object child, XElement childElement)
        {
            string content = ContentPropertyName(target.GetType());
            if (content != null)
            {
                SetOrAdd(target, content, new object[] { child }, new XElement[] { childElement });
            }
            else if (IsCollection(target))
            {
                AddTo(target, child, childElement);
            }
        }

        private static string ContentPropertyName(Type type)
        {
            object[] attributes = type.GetCustomAttributes(typeof(ContentPropertyAttribute), true);
            return attributes.Length == 0 ? null : ((ContentPropertyAttribute)attributes[0]).Name;
        }

        /// <summary>&lt;Owner.Property&gt;: the children are set (single value) or added (collection property).</summary>
        private void SetPropertyElement(object target, XElement element)
        {
            string localName = element.Name.LocalName;
            int dot = localName.LastIndexOf('.');
            string property = localName.Substring(dot + 1);
            Type owner = ResolveType(XName.Get(localName.Substring(0, dot), element.Name.NamespaceName), element);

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

            if (values.Count == 0 && !element.HasElements && element.Value.Trim().Length > 0)
            {
                values.Add(element.Value.Trim());
                elements.Add(element);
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
                if (values.Length == 1)
                {
                    SetValue(target, property, values[0]);
                }
                return;
            }
            object current = info.CanRead && info.GetIndexParameters().Length == 0 ? info.GetValue(target, null) : null;
            for (int i = 0; i < values.Length; i++)
            {
                if (info.CanWrite && (values[i] == null || info.PropertyType.IsInstanceOfType(values[i]) || values[i] is string))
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
            return value is IList || value is IDictionary || (!(value is string) && FindAdd(value.GetType()) != null);
        }

        /// <summary>Adds to a list (Add), or to a dictionary under x:Key or x:Name (an unkeyed dictionary merges).</summary>
        private static void AddTo(object collection, object item, XElement element)
        {
            IDictionary dictionary = collection as IDictionary;
            if (dictionary != null)
            {
                string key = (string)element.Attribute(XName.Get("Key", XamlNs)) ?? (string)element.Attribute(XName.Get("Name", XamlNs));
                IDictionary entries = item as IDictionary;
                if (key != null)
                {
                    dictionary[key] = item;
                }
                else if (entries != null)
                {
                    foreach (DictionaryEntry entry in entries)
                    {
                        dictionary[entry.Key] = entry.Value;
                    }
                }
                return;
            }
            IList list = collection as IList;
            if (list != null)
            {
                list.Add(item);
                return;
            }
            MethodInfo add = FindAdd(collection.GetType());
            if (add != null && (item == null || add.GetParameters()[0].ParameterType.IsInstanceOfType(item)))
            {
                add.Invoke(collection, new object[] { item });
            }
        }

        private static MethodInfo FindAdd(Type type)
        {
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                if (method.Name == "Add" && method.GetParameters().Length == 1)
                {
                    return method;
                }
            }
            return null;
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
            if (ns.Length == 0)
            {
                int dot = localName.IndexOf('.');
                if (dot < 0)
                {
                    SetMember(target, localName, attribute.Value, element);
                }
                else
                {
                    Type owner = ResolveType(XName.Get(localName.Substring(0, dot), element.GetDefaultNamespace().NamespaceName), element);
                    SetAttachedString(target, owner, localName.Substring(dot + 1), attribute.Value, element);
                }
            }
            else if (ns.StartsWith("clr-namespace:") && localName.IndexOf('.') > 0)
            {
                int dot = localName.IndexOf('.');
                Type owner = ResolveType(XName.Get(localName.Substring(0, dot), ns), element);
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
            if (value is BindingValue)
            {
                SetBinding(target, owner, property, ((BindingValue)value).Binding);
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
            object dp = FindDependencyProperty(owner, property);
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
            if (value is BindingValue)
            {
                SetBinding(target, target.GetType(), name, ((BindingValue)value).Binding);
                return;
            }
            if (!SetValue(target, name, value) && IsHandlerName(text))
            {
                // Most likely an event the stand-in does not have: say so, the page still loads.
                Console.Error.WriteLine("XAML " + source + ": " + target.GetType().Name + " has no event " + name
                    + "; handler " + text + " not wired");
            }
        }

        private bool IsHandlerName(string text)
        {
            if (component == null || text.Length == 0 || text.IndexOf(' ') >= 0)
            {
                return false;
            }
            for (Type t = component.GetType(); t != null; t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(AnyInstance))
                {
                    if (method.Name == text && method.GetParameters().Length == 2)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>Sets a CLR property (or else the dependency property) of that name; nothing when neither exists
        /// or the value does not convert. False when there is no such property.</summary>
        private bool SetValue(object target, string name, object value)
        {
            PropertyInfo info = FindProperty(target.GetType(), name);
            if (info != null && info.CanWrite && info.GetIndexParameters().Length == 0)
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
                return true;
            }
            object dp = FindDependencyProperty(target.GetType(), name);
            return dp != null && SetDependencyValue(target, dp, value);
        }

        private static bool SetDependencyValue(object target, object dp, object value)
        {
            MethodInfo setValue = target.GetType().GetMethod("SetValue", new Type[] { dp.GetType(), typeof(object) });
            if (setValue == null)
            {
                return false;
            }
            PropertyInfo typeProperty = dp.GetType().GetProperty("PropertyType");
            Type type = typeProperty == null ? null : typeProperty.GetValue(dp, null) as Type;
            object converted = value;
            if (type != null && !TryConvert(value, type, out converted))
            {
                return true;
            }
            setValue.Invoke(target, new object[] { dp, converted });
            return true;
        }

        private void SetBinding(object target, Type owner, string name, object binding)
        {
            object dp = FindDependencyProperty(owner, name);
            if (dp != null)
            {
                MethodInfo setBinding = target.GetType().GetMethod("SetBinding", new Type[] { dp.GetType(), binding.GetType() });
                if (setBinding != null)
                {
                    setBinding.Invoke(target, new object[] { dp, binding });
                    return;
                }
            }
            bindings.GetOrCreateValue(target).Add(new KeyValuePair<string, object>(name, binding));
        }

        private static object FindDependencyProperty(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name + "Property", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return field.GetValue(null);
                }
                PropertyInfo property = t.GetProperty(name + "Property", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (property != null)
                {
                    return property.GetValue(null, null);
                }
            }
            // Registered without a field: DependencyProperty.Find(ownerType, name).
            Type dpType = SearchLoaded("System.Windows.DependencyProperty");
            MethodInfo find = dpType == null ? null : dpType.GetMethod("Find", BindingFlags.Static | BindingFlags.Public, null, new Type[] { typeof(Type), typeof(string) }, null);
            return find == null ? null : find.Invoke(null, new object[] { type, name });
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
            object handlerTarget = component;
            MethodInfo handler = null;
            for (Type t = component == null ? null : component.GetType(); t != null && handler == null; t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(AnyInstance | BindingFlags.Static))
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
            if (handler.IsStatic)
            {
                handlerTarget = null;
            }

            Type delegateType = info.EventHandlerType;
            Delegate d = handler.IsStatic
                ? Delegate.CreateDelegate(delegateType, handler, false)
                : Delegate.CreateDelegate(delegateType, handlerTarget, handler, false);
            if (d == null)
            {
                d = Wrap(delegateType, handlerTarget, handler, element);
            }
            info.GetAddMethod(true).Invoke(target, new object[] { d });
        }

        /// <summary>A delegate of the event's type that calls handler with its arguments cast to the handler's parameter types.</summary>
        private Delegate Wrap(Type delegateType, object handlerTarget, MethodInfo handler, XElement element)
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
                Expression call = handler.IsStatic
                    ? Expression.Call(handler, arguments)
                    : Expression.Call(Expression.Constant(handlerTarget), handler, arguments);
                return Expression.Lambda(delegateType, call, parameters).Compile();
            }
            catch (Exception e)
            {
                throw Error(element, "handler " + handler.Name + " does not fit event type " + delegateType.Name, e);
            }
        }

        #endregion

        #region Markup extensions and resources

        /// <summary>A {Binding} attribute value: the System.Windows.Data.Binding it made.</summary>
        private sealed class BindingValue
        {
            public readonly object Binding;

            public BindingValue(object binding)
            {
                Binding = binding;
            }
        }

        private sealed class Unset
        {
            public static readonly Unset Value = new Unset();
        }

        /// <summary>The attribute text, or the value of its markup extension; Unset.Value when there is nothing to set.
        /// A {Binding} comes back as a BindingValue.</summary>
        private object Evaluate(string text, XElement element)
        {
            if (text.StartsWith("{}"))
            {
                return text.Substring(2);
            }
            if (!text.StartsWith("{") || !text.EndsWith("}"))
            {
                return text;
            }
            string body = text.Substring(1, text.Length - 2).Trim();
            int space = body.IndexOfAny(new char[] { ' ', '\t', '\r', '\n' });
            string kind = space < 0 ? body : body.Substring(0, space);
            string arguments = space < 0 ? "" : body.Substring(space + 1).Trim();
            int colon = kind.IndexOf(':');
            if (colon >= 0)
            {
                kind = kind.Substring(colon + 1);
            }

            if (kind == "StaticResource")
            {
                string key = arguments;
                if (key.StartsWith("ResourceKey="))
                {
                    key = key.Substring("ResourceKey=".Length).Trim();
                }
                object found;
                return FindResource(key, out found) ? found : Unset.Value;
            }
            if (kind == "Null")
            {
                return null;
            }
            if (kind == "Binding")
            {
                object binding = CreateBinding(arguments, element);
                return binding == null ? Unset.Value : new BindingValue(binding);
            }
            // TemplateBinding, RelativeSource, ... are not modelled.
            return Unset.Value;
        }

        private object CreateBinding(string arguments, XElement element)
        {
            Type type = FindType("System.Windows.Data.Binding");
            if (type == null)
            {
                return null;
            }
            object binding = Activator.CreateInstance(type);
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
                if (text.Length > 1 && text.StartsWith("'") && text.EndsWith("'"))
                {
                    text = text.Substring(1, text.Length - 2);
                }
                object value = Evaluate(text, element);
                if (value != Unset.Value && !(value is BindingValue))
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
            for (int i = ancestors.Count - 1; i >= 0; i--)
            {
                if (TryGetResource(ResourcesOf(ancestors[i]), key, out value))
                {
                    return true;
                }
            }
            PropertyInfo current = typeof(Application).GetProperty("Current", BindingFlags.Static | BindingFlags.Public);
            object application = current == null ? null : current.GetValue(null, null);
            return TryGetResource(ResourcesOf(application), key, out value);
        }

        private static object ResourcesOf(object element)
        {
            if (element == null)
            {
                return null;
            }
            if (element is IDictionary)
            {
                return element;
            }
            PropertyInfo resources = FindProperty(element.GetType(), "Resources");
            return resources == null ? null : resources.GetValue(element, null);
        }

        private static bool TryGetResource(object resources, string key, out object value)
        {
            IDictionary dictionary = resources as IDictionary;
            value = null;
            if (dictionary == null || !dictionary.Contains(key))
            {
                return false;
            }
            value = dictionary[key];
            return true;
        }

        #endregion

        #region Types

        /// <summary>The CLR type of a XAML element name (default namespace, clr-namespace:, x:), or null.</summary>
        private Type ResolveType(XName name, XElement context)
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
            if (ns == XamlNs)
            {
                return FindType("System." + name.LocalName);
            }
            return null;
        }

        private Type FindType(string fullName)
        {
            lock (types)
            {
                Type type;
                if (types.TryGetValue(fullName, out type))
                {
                    return type;
                }
                type = SearchLoaded(fullName);
                if (type == null)
                {
                    LoadReferences(component == null ? null : component.GetType().Assembly);
                    LoadReferences(Assembly.GetEntryAssembly());
                    type = SearchLoaded(fullName);
                }
                if (type != null)
                {
                    types[fullName] = type;
                }
                return type;
            }
        }

        private static Type SearchLoaded(string fullName)
        {
            foreach (Assembly assembly in LoadedAssemblies())
            {
                Type type = assembly.GetType(fullName, false);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        private static void LoadReferences(Assembly assembly)
        {
            if (assembly == null)
            {
                return;
            }
            foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
            {
                try
                {
                    Assembly.Load(reference);
                }
                catch (Exception)
                {
                    // Not there: its types are not needed.
                }
            }
        }

        #endregion

        #region Conversion

        /// <summary>value as type: as is when it fits, converted when it is text; false when it cannot be.</summary>
        private static bool TryConvert(object value, Type type, out object converted)
        {
            converted = value;
            if (value is BindingValue)
            {
                return false;
            }
            if (value == null)
            {
                return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            }
            if (type.IsInstanceOfType(value))
            {
                return true;
            }
            try
            {
                string text = value as string;
                if (text != null)
                {
                    converted = ConvertString(text, type);
                    return converted != null;
                }
                Type underlying = Nullable.GetUnderlyingType(type) ?? type;
                if (value is IConvertible && underlying.IsPrimitive)
                {
                    converted = Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception)
            {
                // Does not convert: nothing is set.
            }
            return false;
        }

        /// <summary>Text to type (enums, numbers, bool, Uri, TimeSpan, colours and brushes, images, GridLength,
        /// Thickness-like "1,2,3,4", named static values, Parse, constructors from a string); null when it does not convert.</summary>
        private static object ConvertString(string text, Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                type = underlying;
            }
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(double) || type == typeof(float))
            {
                double number = text == "Auto" ? double.NaN : double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                return Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type == typeof(Uri))
            {
                return new Uri(text, UriKind.RelativeOrAbsolute);
            }

            switch (type.Name)
            {
                case "Color":
                    return ParseColor(text, type);
                case "GridLength":
                    return ParseGridLength(text, type);
            }
            Type solidBrush = SearchLoaded("System.Windows.Media.SolidColorBrush");
            if (solidBrush != null && type.IsAssignableFrom(solidBrush))
            {
                ConstructorInfo ctor = FindConstructor(solidBrush, "Color");
                return ctor == null ? null : ctor.Invoke(new object[] { ParseColor(text, ctor.GetParameters()[0].ParameterType) });
            }
            Type bitmap = SearchLoaded("System.Windows.Media.Imaging.BitmapImage");
            if (bitmap != null && type.IsAssignableFrom(bitmap))
            {
                ConstructorInfo ctor = bitmap.GetConstructor(new Type[] { typeof(Uri) });
                return ctor == null ? null : ctor.Invoke(new object[] { new Uri(text, UriKind.RelativeOrAbsolute) });
            }

            object named = NamedValue(type, type, text);
            if (named == null)
            {
                Type companion = type.Assembly.GetType(type.FullName + "s", false);
                named = companion == null ? null : NamedValue(companion, type, text);
            }
            if (named != null)
            {
                return named;
            }

            MethodInfo parse = type.GetMethod("Parse", BindingFlags.Static | BindingFlags.Public, null, new Type[] { typeof(string) }, null);
            if (parse != null)
            {
                return parse.Invoke(null, new object[] { text });
            }
            foreach (ConstructorInfo ctor in type.GetConstructors())
            {
                ParameterInfo[] parameters = ctor.GetParameters();
                if (parameters.Length == 1 && parameters[0].ParameterType == typeof(string))
                {
                    return ctor.Invoke(new object[] { text });
                }
                if (parameters.Length == 2 && parameters[0].ParameterType == typeof(string) && parameters[1].ParameterType.IsArray)
                {
                    return ctor.Invoke(new object[] { text, Array.CreateInstance(parameters[1].ParameterType.GetElementType(), 0) });
                }
            }
            return FromNumbers(text, type);
        }

        /// <summary>"1,2,3,4" or "12" to a constructor taking as many doubles (Thickness, CornerRadius, Point...);
        /// a single TimeSpan constructor (Duration).</summary>
        private static object FromNumbers(string text, Type type)
        {
            string[] parts = text.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (ConstructorInfo ctor in type.GetConstructors())
            {
                ParameterInfo[] parameters = ctor.GetParameters();
                if (parameters.Length == 1 && parameters[0].ParameterType == typeof(TimeSpan))
                {
                    return ctor.Invoke(new object[] { TimeSpan.Parse(text, CultureInfo.InvariantCulture) });
                }
                if (parameters.Length != parts.Length)
                {
                    continue;
                }
                bool numbers = true;
                foreach (ParameterInfo parameter in parameters)
                {
                    numbers &= parameter.ParameterType == typeof(double);
                }
                if (numbers)
                {
                    object[] values = new object[parts.Length];
                    for (int i = 0; i < parts.Length; i++)
                    {
                        values[i] = double.Parse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture);
                    }
                    return ctor.Invoke(values);
                }
            }
            return null;
        }

        /// <summary>A public static property or field of holder, named text (any case), of the type wanted.</summary>
        private static object NamedValue(Type holder, Type wanted, string text)
        {
            foreach (PropertyInfo property in holder.GetProperties(BindingFlags.Static | BindingFlags.Public))
            {
                if (string.Equals(property.Name, text, StringComparison.OrdinalIgnoreCase) && wanted.IsAssignableFrom(property.PropertyType))
                {
                    return property.GetValue(null, null);
                }
            }
            foreach (FieldInfo field in holder.GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                if (string.Equals(field.Name, text, StringComparison.OrdinalIgnoreCase) && wanted.IsAssignableFrom(field.FieldType))
                {
                    return field.GetValue(null);
                }
            }
            return null;
        }

        private static ConstructorInfo FindConstructor(Type type, string parameterTypeName)
        {
            foreach (ConstructorInfo ctor in type.GetConstructors())
            {
                ParameterInfo[] parameters = ctor.GetParameters();
                if (parameters.Length == 1 && parameters[0].ParameterType.Name == parameterTypeName)
                {
                    return ctor;
                }
            }
            return null;
        }

        /// <summary>"#AARRGGBB", "#RRGGBB", "#ARGB", "#RGB" or a name of Colors, through Color.FromArgb.</summary>
        private static object ParseColor(string text, Type colorType)
        {
            if (!text.StartsWith("#"))
            {
                Type colors = colorType.Assembly.GetType(colorType.FullName + "s", false);
                return colors == null ? null : NamedValue(colors, colorType, text);
            }
            string hex = text.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                string wide = "";
                foreach (char c in hex)
                {
                    wide += new string(c, 2);
                }
                hex = wide;
            }
            if (hex.Length == 6)
            {
                hex = "FF" + hex;
            }
            uint argb = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            MethodInfo fromArgb = colorType.GetMethod("FromArgb", new Type[] { typeof(byte), typeof(byte), typeof(byte), typeof(byte) });
            return fromArgb.Invoke(null, new object[] { (byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb });
        }

        /// <summary>"Auto", "*", "2*" or a number of pixels.</summary>
        private static object ParseGridLength(string text, Type type)
        {
            if (string.Equals(text, "Auto", StringComparison.OrdinalIgnoreCase))
            {
                return NamedValue(type, type, "Auto");
            }
            ConstructorInfo withUnit = null;
            foreach (ConstructorInfo ctor in type.GetConstructors())
            {
                if (ctor.GetParameters().Length == 2 && ctor.GetParameters()[1].ParameterType.IsEnum)
                {
                    withUnit = ctor;
                }
            }
            bool star = text.EndsWith("*");
            double value = star ? (text.Length == 1 ? 1.0 : double.Parse(text.Substring(0, text.Length - 1), CultureInfo.InvariantCulture))
                : double.Parse(text, CultureInfo.InvariantCulture);
            if (withUnit == null)
            {
                return null;
            }
            Type unit = withUnit.GetParameters()[1].ParameterType;
            return withUnit.Invoke(new object[] { value, Enum.Parse(unit, star ? "Star" : "Pixel") });
        }

        #endregion

        #region Resources of the app

        /// <summary>The embedded resource for "/Assembly;component/path", "Assembly;component/path", "/path" or "path"
        /// (path compared without case), from the assembly named or else fallback (else Application.Current's assembly).</summary>
        internal static Stream OpenResource(Uri uri, Assembly fallback)
        {
            string path = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString;
            int query = path.IndexOfAny(new char[] { '?', '#' });
            if (query >= 0)
            {
                path = path.Substring(0, query);
            }
            path = path.Replace('\\', '/').TrimStart('/');
            Assembly assembly = fallback;
            int component = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (component >= 0)
            {
                string assemblyName = path.Substring(0, component);
                path = path.Substring(component + ";component/".Length);
                assembly = FindAssembly(assemblyName) ?? fallback;
            }
            if (assembly == null)
            {
                PropertyInfo current = typeof(Application).GetProperty("Current", BindingFlags.Static | BindingFlags.Public);
                object application = current == null ? null : current.GetValue(null, null);
                assembly = application != null ? application.GetType().Assembly : Assembly.GetEntryAssembly();
            }
            if (assembly == null)
            {
                return null;
            }
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (string.Equals(name, path, StringComparison.OrdinalIgnoreCase))
                {
                    return assembly.GetManifestResourceStream(name);
                }
            }
            return null;
        }

        private static Assembly FindAssembly(string name)
        {
            foreach (Assembly assembly in LoadedAssemblies())
            {
                if (string.Equals(assembly.GetName().Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return assembly;
                }
            }
            try
            {
                return Assembly.Load(new AssemblyName(name));
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal static string ContentType(Uri uri)
        {
            string path = uri.OriginalString.ToLowerInvariant();
            if (path.EndsWith(".xaml"))
            {
                return "application/xaml+xml";
            }
            if (path.EndsWith(".jpg") || path.EndsWith(".jpeg"))
            {
                return "image/jpeg";
            }
            if (path.EndsWith(".png"))
            {
                return "image/png";
            }
            if (path.EndsWith(".xml"))
            {
                return "text/xml";
            }
            return "application/octet-stream";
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
            return inner == null ? new XamlParseException(where + message) : new XamlParseException(where + message, inner);
        }
    }
}
