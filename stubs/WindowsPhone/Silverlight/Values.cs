// Stand-in for Silverlight's small System.Windows types (System.Windows.dll): value structs, enums, routed event args, PropertyPath, ResourceDictionary, templates, MessageBox, visual states.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }

    public enum TextAlignment
    {
        Center,
        Left,
        Right,
        Justify
    }

    public enum TextWrapping
    {
        Wrap,
        NoWrap
    }

    public enum GridUnitType
    {
        Auto,
        Pixel,
        Star
    }

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    public struct Point
    {
        public Point(double x, double y)
            : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public override string ToString()
        {
            return X.ToString(CultureInfo.InvariantCulture) + "," + Y.ToString(CultureInfo.InvariantCulture);
        }
    }

    public struct Size
    {
        public Size(double width, double height)
            : this()
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    public struct Thickness
    {
        public Thickness(double uniformLength)
            : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
            : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom);
        }
    }

    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius)
            : this()
        {
            TopLeft = TopRight = BottomRight = BottomLeft = uniformRadius;
        }

        public double TopLeft { get; set; }

        public double TopRight { get; set; }

        public double BottomRight { get; set; }

        public double BottomLeft { get; set; }
    }

    public struct GridLength
    {
        private readonly double value;
        private readonly GridUnitType unitType;

        public GridLength(double pixels)
            : this(pixels, GridUnitType.Pixel)
        {
        }

        public GridLength(double value, GridUnitType type)
        {
            this.value = value;
            unitType = type;
        }

        public static GridLength Auto
        {
            get { return new GridLength(1.0, GridUnitType.Auto); }
        }

        public double Value
        {
            get { return value; }
        }

        public GridUnitType GridUnitType
        {
            get { return unitType; }
        }

        public bool IsAuto
        {
            get { return unitType == GridUnitType.Auto; }
        }

        public bool IsStar
        {
            get { return unitType == GridUnitType.Star; }
        }

        public bool IsAbsolute
        {
            get { return unitType == GridUnitType.Pixel; }
        }
    }

    public struct FontWeight
    {
        private readonly int weight;

        internal FontWeight(int weight)
        {
            this.weight = weight;
        }

        public override string ToString()
        {
            return weight.ToString(CultureInfo.InvariantCulture);
        }
    }

    public static class FontWeights
    {
        public static FontWeight Thin { get { return new FontWeight(100); } }
        public static FontWeight Light { get { return new FontWeight(300); } }
        public static FontWeight Normal { get { return new FontWeight(400); } }
        public static FontWeight SemiBold { get { return new FontWeight(600); } }
        public static FontWeight Bold { get { return new FontWeight(700); } }
        public static FontWeight Black { get { return new FontWeight(900); } }
    }

    public class RoutedEventArgs : EventArgs
    {
        public RoutedEventArgs()
        {
        }

        /// <summary>The element the event started on (settable by the host and tests).</summary>
        public object OriginalSource { get; set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public ExceptionRoutedEventArgs(Exception errorException)
        {
            ErrorException = errorException;
        }

        public Exception ErrorException { get; private set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool isTerminating)
        {
            ExceptionObject = ex;
            IsTerminating = isTerminating;
        }

        public Exception ExceptionObject { get; set; }

        public bool Handled { get; set; }

        public bool IsTerminating { get; private set; }
    }

    public sealed class StartupEventArgs : EventArgs
    {
        public StartupEventArgs()
        {
            InitParams = new Dictionary<string, string>();
        }

        public IDictionary<string, string> InitParams { get; private set; }
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    /// <summary>A property path: a dependency property (code) or a string such as "(UIElement.RenderTransform).(CompositeTransform.TranslateX)" (XAML).</summary>
    public sealed class PropertyPath
    {
        public PropertyPath(object parameter)
        {
            DependencyProperty dp = parameter as DependencyProperty;
            if (dp != null)
            {
                Property = dp;
                Path = "(" + dp.OwnerType.Name + "." + dp.Name + ")";
            }
            else
            {
                Path = parameter == null ? String.Empty : parameter.ToString();
            }
        }

        public PropertyPath(string path, params object[] pathParameters)
        {
            Path = path ?? String.Empty;
        }

        public string Path { get; private set; }

        /// <summary>The property when the path was made from one.</summary>
        public DependencyProperty Property { get; private set; }

        public override string ToString()
        {
            return Path;
        }
    }

    /// <summary>Resources keyed by x:Key; a missing key reads as null.</summary>
    public class ResourceDictionary : DependencyObject, IDictionary<object, object>, IDictionary
    {
        private readonly Dictionary<object, object> items = new Dictionary<object, object>();
        private readonly List<ResourceDictionary> merged = new List<ResourceDictionary>();

        public IList<ResourceDictionary> MergedDictionaries
        {
            get { return merged; }
        }

        public Uri Source { get; set; }

        public object this[object key]
        {
            get
            {
                lock (items)
                {
                    object value;
                    if (items.TryGetValue(key, out value))
                    {
                        return value;
                    }
                }
                foreach (ResourceDictionary dictionary in merged)
                {
                    if (dictionary.Contains(key))
                    {
                        return dictionary[key];
                    }
                }
                return null;
            }
            set
            {
                lock (items)
                {
                    items[key] = value;
                }
            }
        }

        public int Count
        {
            get
            {
                lock (items)
                {
                    return items.Count;
                }
            }
        }

        public ICollection<object> Keys
        {
            get
            {
                lock (items)
                {
                    return new List<object>(items.Keys);
                }
            }
        }

        public ICollection<object> Values
        {
            get
            {
                lock (items)
                {
                    return new List<object>(items.Values);
                }
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Contains(object key)
        {
            lock (items)
            {
                if (items.ContainsKey(key))
                {
                    return true;
                }
            }
            foreach (ResourceDictionary dictionary in merged)
            {
                if (dictionary.Contains(key))
                {
                    return true;
                }
            }
            return false;
        }

        public void Add(object key, object value)
        {
            lock (items)
            {
                items.Add(key, value);
            }
        }

        public bool Remove(object key)
        {
            lock (items)
            {
                return items.Remove(key);
            }
        }

        public void Clear()
        {
            lock (items)
            {
                items.Clear();
            }
        }

        public bool ContainsKey(object key)
        {
            return Contains(key);
        }

        public bool TryGetValue(object key, out object value)
        {
            value = this[key];
            return Contains(key);
        }

        public void Add(KeyValuePair<object, object> item)
        {
            Add(item.Key, item.Value);
        }

        public bool Contains(KeyValuePair<object, object> item)
        {
            return Contains(item.Key) && Object.Equals(this[item.Key], item.Value);
        }

        public void CopyTo(KeyValuePair<object, object>[] array, int arrayIndex)
        {
            lock (items)
            {
                ((ICollection<KeyValuePair<object, object>>)items).CopyTo(array, arrayIndex);
            }
        }

        public bool Remove(KeyValuePair<object, object> item)
        {
            return Remove(item.Key);
        }

        public IEnumerator<KeyValuePair<object, object>> GetEnumerator()
        {
            lock (items)
            {
                return new List<KeyValuePair<object, object>>(items).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #region IDictionary

        bool IDictionary.IsFixedSize
        {
            get { return false; }
        }

        ICollection IDictionary.Keys
        {
            get { return (ICollection)Keys; }
        }

        ICollection IDictionary.Values
        {
            get { return (ICollection)Values; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return items; }
        }

        void IDictionary.Remove(object key)
        {
            Remove(key);
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            lock (items)
            {
                return new Dictionary<object, object>(items).GetEnumerator();
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            lock (items)
            {
                ((ICollection)items).CopyTo(array, index);
            }
        }

        #endregion
    }

    /// <summary>Base of the templates the XAML loader fills.</summary>
    public abstract class FrameworkTemplate : DependencyObject
    {
    }

    /// <summary>An item template; the XAML loader (Xaml/) keeps its XML and builds it in LoadContent().</summary>
    public partial class DataTemplate : FrameworkTemplate
    {
    }

    /// <summary>Shows nothing: prints the text on standard output and answers OK.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, String.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("MessageBox: " + (String.IsNullOrEmpty(caption) ? String.Empty : caption + ": ") + messageBoxText);
            return MessageBoxResult.OK;
        }
    }

    [ContentProperty("Storyboard")]
    public sealed class VisualState : DependencyObject
    {
        public string Name { get; set; }

        public Storyboard Storyboard { get; set; }
    }

    public sealed class VisualStateChangedEventArgs : EventArgs
    {
        public VisualStateChangedEventArgs(VisualState oldState, VisualState newState, Control control)
        {
            OldState = oldState;
            NewState = newState;
            Control = control;
        }

        public VisualState OldState { get; private set; }

        public VisualState NewState { get; private set; }

        public Control Control { get; private set; }
    }

    [ContentProperty("States")]
    public sealed class VisualStateGroup : DependencyObject
    {
        private readonly List<VisualState> states = new List<VisualState>();

        public string Name { get; set; }

        public IList States
        {
            get { return states; }
        }

        public VisualState CurrentState { get; private set; }

        public event EventHandler<VisualStateChangedEventArgs> CurrentStateChanging;

        public event EventHandler<VisualStateChangedEventArgs> CurrentStateChanged;

        internal bool GoTo(Control control, string stateName)
        {
            foreach (VisualState state in states)
            {
                if (state.Name == stateName)
                {
                    VisualState old = CurrentState;
                    if (old == state)
                    {
                        return true;
                    }
                    VisualStateChangedEventArgs e = new VisualStateChangedEventArgs(old, state, control);
                    EventHandler<VisualStateChangedEventArgs> changing = CurrentStateChanging;
                    if (changing != null)
                    {
                        changing(this, e);
                    }
                    CurrentState = state;
                    EventHandler<VisualStateChangedEventArgs> changed = CurrentStateChanged;
                    if (changed != null)
                    {
                        changed(this, e);
                    }
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>Visual state groups kept as an attached list on the element; GoToState switches the group's current state and raises its events.</summary>
    public class VisualStateManager : DependencyObject
    {
        public static readonly DependencyProperty VisualStateGroupsProperty =
            DependencyProperty.RegisterAttached("VisualStateGroups", typeof(IList), typeof(VisualStateManager), null);

        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            IList groups = (IList)obj.GetValue(VisualStateGroupsProperty);
            if (groups == null)
            {
                groups = new List<VisualStateGroup>();
                obj.SetValue(VisualStateGroupsProperty, groups);
            }
            return groups;
        }

        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            foreach (VisualStateGroup group in GetVisualStateGroups(control))
            {
                if (group.GoTo(control, stateName))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
