// Stand-in for Silverlight's UIElement and FrameworkElement (System.Windows.dll): property holders with real events, a logical tree (Parent, children), name scopes, inherited DataContext. No layout, no drawing.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    /// <summary>An element. RaiseTap()/RaiseDoubleTap()/RaiseManipulation...() (host and tests) bubble up the Parent chain until Handled.</summary>
    public abstract class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));

        private DependencyObject logicalParent;

        internal UIElement()
        {
            Opacity = 1.0;
            IsHitTestVisible = true;
        }

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        /// <summary>
        /// Opacity, RenderTransform, Projection and IsHitTestVisible are plain properties here with
        /// no dependency property behind them, so SetBinding cannot target them. In Silverlight all
        /// four are dependency properties.
        /// </summary>
        public double Opacity { get; set; }

        public Transform RenderTransform { get; set; }

        public Projection Projection { get; set; }

        public bool IsHitTestVisible { get; set; }

        internal DependencyObject LogicalParent
        {
            get { return logicalParent; }
            set { logicalParent = value; }
        }

        public event EventHandler<GestureEventArgs> Tap;

        public event EventHandler<GestureEventArgs> DoubleTap;

        /// <summary>
        /// Hold and ManipulationDelta are never invoked by any Raise method of this class, so their
        /// handlers never run in this stub. In Silverlight the touch system raises both.
        /// </summary>
        public event EventHandler<GestureEventArgs> Hold;

        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;

        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;

        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        public event RoutedEventHandler LostFocus;

        #region Input from the host and tests

        public void RaiseTap()
        {
            Bubble(new GestureEventArgs(), delegate(UIElement el) { return el.Tap; });
        }

        public void RaiseDoubleTap()
        {
            Bubble(new GestureEventArgs(), delegate(UIElement el) { return el.DoubleTap; });
        }

        public void RaiseManipulationStarted(ManipulationStartedEventArgs e)
        {
            if (e.ManipulationContainer == null)
            {
                e.ManipulationContainer = this;
            }
            Bubble(e, delegate(UIElement el) { return el.ManipulationStarted; });
        }

        public void RaiseManipulationCompleted(ManipulationCompletedEventArgs e)
        {
            if (e.ManipulationContainer == null)
            {
                e.ManipulationContainer = this;
            }
            Bubble(e, delegate(UIElement el) { return el.ManipulationCompleted; });
        }

        internal void RaiseLostFocus()
        {
            RoutedEventArgs e = new RoutedEventArgs();
            for (UIElement el = this; el != null; el = el.logicalParent as UIElement)
            {
                RoutedEventHandler handler = el.LostFocus;
                if (handler != null)
                {
                    handler(el, e);
                }
            }
        }

        private delegate EventHandler<T> HandlerOf<T>(UIElement element) where T : EventArgs;

        private void Bubble<T>(T e, HandlerOf<T> handlerOf) where T : RoutedEventArgs, IHandledEventArgs
        {
            for (UIElement el = this; el != null && !e.Handled; el = el.logicalParent as UIElement)
            {
                EventHandler<T> handler = handlerOf(el);
                if (handler != null)
                {
                    handler(el, e);
                }
            }
        }

        #endregion

        /// <summary>The logical children (content, children, child, item containers); generate: make item containers not made yet.</summary>
        protected internal virtual void CollectChildren(List<DependencyObject> children, bool generate)
        {
        }

        internal static void Adopt(DependencyObject parent, object oldChild, object newChild)
        {
            UIElement old = oldChild as UIElement;
            if (old != null && old.logicalParent == parent)
            {
                old.logicalParent = null;
            }
            UIElement child = newChild as UIElement;
            if (child != null)
            {
                child.logicalParent = parent;
            }
        }
    }

    public abstract class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty =
            DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), null);

        public static readonly DependencyProperty MarginProperty =
            DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);

        private ResourceDictionary resources;
        private Dictionary<string, object> nameScope;

        internal FrameworkElement()
        {
            Width = Double.NaN;
            Height = Double.NaN;
        }

        public string Name { get; set; }

        /// <summary>The local value, else the parent's (inherited down the logical tree).</summary>
        public object DataContext
        {
            get { return GetValue(DataContextProperty); }
            set { SetValue(DataContextProperty, value); }
        }

        public DependencyObject Parent
        {
            get { return LogicalParent; }
        }

        public ResourceDictionary Resources
        {
            get
            {
                if (resources == null)
                {
                    resources = new ResourceDictionary();
                }
                return resources;
            }
            set { resources = value; }
        }

        /// <summary>
        /// Width and Height are plain properties here, unlike Silverlight's WidthProperty and
        /// HeightProperty, so they cannot be bound and changing them starts no layout.
        /// </summary>
        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>No layout: the set Width, else 0.</summary>
        public double ActualWidth
        {
            get { return Double.IsNaN(Width) ? 0.0 : Width; }
        }

        /// <summary>No layout: the set Height, else 0.</summary>
        public double ActualHeight
        {
            get { return Double.IsNaN(Height) ? 0.0 : Height; }
        }

        public Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }

        public Style Style { get; set; }

        /// <summary>
        /// Loaded fires only when RaiseLoaded is called, and Unloaded only through RaiseUnloaded.
        /// Silverlight raises them itself when an element enters or leaves the live tree.
        /// </summary>
        public event RoutedEventHandler Loaded;

        public event RoutedEventHandler Unloaded;

        /// <summary>
        /// Never raised in this stub, since it has no layout pass; Silverlight raises it after
        /// layout updates.
        /// </summary>
        public event EventHandler LayoutUpdated;

        /// <summary>The element registered under the name in the name scope of this element or of an ancestor, else the first descendant of the root with that Name.</summary>
        public object FindName(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return null;
            }
            DependencyObject root = this;
            for (DependencyObject d = this; d != null; d = ParentOf(d))
            {
                FrameworkElement fe = d as FrameworkElement;
                if (fe != null && fe.nameScope != null)
                {
                    object found;
                    lock (fe.nameScope)
                    {
                        if (fe.nameScope.TryGetValue(name, out found))
                        {
                            return found;
                        }
                    }
                }
                root = d;
            }
            return FindDescendant(root, name);
        }

        /// <summary>For the XAML loader: registers an x:Name in this element's name scope (the root of a loaded XAML or template).</summary>
        internal void RegisterName(string name, object scopedElement)
        {
            if (nameScope == null)
            {
                nameScope = new Dictionary<string, object>();
            }
            lock (nameScope)
            {
                nameScope[name] = scopedElement;
            }
        }

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            return SetBindingCore(dp, binding);
        }

        /// <summary>Raises Loaded on the logical children (already created ones) and then on this element. Used by the frame when a page is shown.</summary>
        public void RaiseLoaded()
        {
            List<DependencyObject> children = new List<DependencyObject>();
            CollectChildren(children, false);
            foreach (DependencyObject child in children)
            {
                FrameworkElement fe = child as FrameworkElement;
                if (fe != null)
                {
                    fe.RaiseLoaded();
                }
            }
            RoutedEventHandler handler = Loaded;
            if (handler != null)
            {
                handler(this, new RoutedEventArgs());
            }
        }

        /// <summary>Raises Unloaded on this element and its logical children.</summary>
        public void RaiseUnloaded()
        {
            RoutedEventHandler handler = Unloaded;
            if (handler != null)
            {
                handler(this, new RoutedEventArgs());
            }
            List<DependencyObject> children = new List<DependencyObject>();
            CollectChildren(children, false);
            foreach (DependencyObject child in children)
            {
                FrameworkElement fe = child as FrameworkElement;
                if (fe != null)
                {
                    fe.RaiseUnloaded();
                }
            }
        }

        /// <summary>Lets derived controls (other assemblies) set the logical parent of an element they hold.</summary>
        protected static void SetLogicalParent(UIElement child, DependencyObject parent)
        {
            if (child != null)
            {
                child.LogicalParent = parent;
            }
        }

        internal override object GetUnsetValue(DependencyProperty dp)
        {
            if (dp == DataContextProperty)
            {
                FrameworkElement parent = LogicalParent as FrameworkElement;
                if (parent != null)
                {
                    return parent.DataContext;
                }
            }
            return base.GetUnsetValue(dp);
        }

        internal static DependencyObject ParentOf(DependencyObject d)
        {
            UIElement element = d as UIElement;
            return element == null ? null : element.LogicalParent;
        }

        private static object FindDescendant(DependencyObject root, string name)
        {
            List<DependencyObject> children = new List<DependencyObject>();
            UIElement element = root as UIElement;
            if (element == null)
            {
                return null;
            }
            element.CollectChildren(children, false);
            foreach (DependencyObject child in children)
            {
                FrameworkElement fe = child as FrameworkElement;
                if (fe != null && fe.Name == name)
                {
                    return fe;
                }
            }
            foreach (DependencyObject child in children)
            {
                object found = FindDescendant(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    /// <summary>Styles are not applied; kept only so XAML can name one.</summary>
    public sealed class Style : DependencyObject
    {
    }
}
