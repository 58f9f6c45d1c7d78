// Stand-in for Silverlight's small System.Windows types (System.Windows.dll): value structs, enums, routed event args, PropertyPath, ResourceDictionary, templates, MessageBox, visual states.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Markup;

namespace System.Windows
{
    /// <summary>
    /// System.Windows value types, enums and event data as bare holders. The enums carry fewer
    /// members than Silverlight's, structs only store their fields, and MessageBox, templates and
    /// visual state types do no UI work.
    /// </summary>
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    public enum VerticalAlignment
    {
        /// <summary>
        /// Only Top and Center, while Silverlight's VerticalAlignment also has Bottom and Stretch.
        /// XAML naming those fails to convert here and sets nothing.
        /// </summary>
        Top,
        Center
    }

    public enum TextAlignment
    {
        Left
    }

    public enum TextWrapping
    {
        Wrap
    }

    public enum GridUnitType
    {
        Auto,
        Pixel,
        Star
    }

    public enum MessageBoxResult
    {
        OK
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
    }

    /// <summary>Set from XAML ("Auto", "*", "2*", pixels), never read: there is no layout.</summary>
    public struct GridLength
    {
        public GridLength(double value, GridUnitType type)
        {
        }

        public static GridLength Auto
        {
            get { return new GridLength(1.0, GridUnitType.Auto); }
        }
    }

    public struct FontWeight
    {
    }

    public static class FontWeights
    {
        /// <summary>
        /// FontWeight carries no value in this stub, so Light and Bold are indistinguishable,
        /// unlike Silverlight's distinct weights.
        /// </summary>
        public static FontWeight Light { get { return new FontWeight(); } }
        public static FontWeight Bold { get { return new FontWeight(); } }
    }

    public class RoutedEventArgs : EventArgs
    {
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
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool isTerminating)
        {
            ExceptionObject = ex;
        }

        public Exception ExceptionObject { get; set; }
    }

    /// <summary>A binding's path (text); a storyboard's target property (not kept: nothing is animated).</summary>
    public sealed class PropertyPath
    {
        public PropertyPath(object parameter)
        {
            Path = String.Empty;
        }

        public PropertyPath(string path, params object[] pathParameters)
        {
            Path = path ?? String.Empty;
        }

        public string Path { get; private set; }
    }

    /// <summary>Resources keyed by x:Key; a missing key reads as null.</summary>
    public class ResourceDictionary : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get
            {
                object value;
                TryGetValue(key, out value);
                return value;
            }
            set { base[key] = value; }
        }

        public bool Contains(object key)
        {
            return ContainsKey(key);
        }
    }

    /// <summary>An item template; the XAML loader (Xaml/) keeps its XML and builds it in LoadContent().</summary>
    public partial class DataTemplate : DependencyObject
    {
    }

    /// <summary>Shows nothing: prints the text on standard output and answers OK.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            Console.WriteLine("MessageBox: " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }

    public sealed class VisualState : DependencyObject
    {
        public string Name { get; set; }
    }

    public sealed class VisualStateChangedEventArgs : EventArgs
    {
        public VisualState NewState { get; private set; }
    }

    /// <summary>No state changes happen: there is no scrolling to report.</summary>
    public sealed class VisualStateGroup : DependencyObject
    {
        public string Name { get; set; }

        public event EventHandler<VisualStateChangedEventArgs> CurrentStateChanged;
    }

    /// <summary>Visual state groups kept as an attached list on the element.</summary>
    public class VisualStateManager : DependencyObject
    {
        private static readonly DependencyProperty VisualStateGroupsProperty =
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
    }
}
