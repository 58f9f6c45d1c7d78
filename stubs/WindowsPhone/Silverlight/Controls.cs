// Stand-in for Silverlight's System.Windows.Controls (System.Windows.dll): controls as property holders that raise their events and keep their logical children. No layout, no drawing, no templates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    public enum SelectionMode
    {
        Single,
        Multiple
    }

    public enum ScrollBarVisibility
    {
        Disabled,
        Auto
    }

    /// <summary>The children of a panel: each one's logical parent is the panel.</summary>
    public sealed class UIElementCollection : Collection<UIElement>
    {
        private readonly DependencyObject owner;

        internal UIElementCollection(DependencyObject owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            UIElement.Adopt(owner, null, item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            UIElement.Adopt(owner, this[index], item);
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            UIElement.Adopt(owner, this[index], null);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (UIElement item in this)
            {
                UIElement.Adopt(owner, item, null);
            }
            base.ClearItems();
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Both lists are dropped here, while Silverlight's event args expose them as RemovedItems
        /// and AddedItems.
        /// </summary>
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
        }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    /// <summary>Base of controls. Focus() raises LostFocus on the control that had the focus.</summary>
    public abstract class Control : FrameworkElement
    {
        private static Control focused;

        protected Control()
        {
            FontSize = 20.0;
        }

        /// <summary>
        /// These are plain properties here, not dependency properties as in Silverlight. They take
        /// no binding and raise no change callback.
        /// </summary>
        public Brush Background { get; set; }

        public Brush Foreground { get; set; }

        public Brush BorderBrush { get; set; }

        public double FontSize { get; set; }

        public FontFamily FontFamily { get; set; }

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public bool Focus()
        {
            // Only IsEnabled and Visibility are checked here. Silverlight also refuses a control
            // that is not a tab stop or not in the live visual tree. This stub never raises
            // GotFocus, which Silverlight raises on the control that gets the focus.
            if (!IsEnabled || Visibility != Visibility.Visible)
            {
                return false;
            }
            Control old = focused;
            focused = this;
            if (old != null && old != this)
            {
                old.RaiseLostFocus();
            }
            return true;
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(OnContentPropertyChanged));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        protected internal override void CollectChildren(List<DependencyObject> children, bool generate)
        {
            UIElement content = Content as UIElement;
            if (content != null)
            {
                children.Add(content);
            }
        }

        private static void OnContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement.Adopt(d, e.OldValue, e.NewValue);
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        private UIElement content;

        public UIElement Content
        {
            get { return content; }
            set
            {
                UIElement.Adopt(this, content, value);
                content = value;
            }
        }

        protected internal override void CollectChildren(List<DependencyObject> children, bool generate)
        {
            if (content != null)
            {
                children.Add(content);
            }
        }
    }

    [ContentProperty("Children")]
    public abstract class Panel : FrameworkElement
    {
        private readonly UIElementCollection children;

        protected Panel()
        {
            children = new UIElementCollection(this);
        }

        public UIElementCollection Children
        {
            get { return children; }
        }

        public Brush Background { get; set; }

        protected internal override void CollectChildren(List<DependencyObject> list, bool generate)
        {
            foreach (UIElement child in children)
            {
                list.Add(child);
            }
        }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; }
    }

    public class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; }
    }

    /// <summary>Row and column of the children are kept (set from XAML), never read: there is no layout.</summary>
    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty =
            DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);

        public static readonly DependencyProperty ColumnProperty =
            DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);

        public static readonly DependencyProperty RowSpanProperty =
            DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        public static readonly DependencyProperty ColumnSpanProperty =
            DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        private readonly Collection<RowDefinition> rows = new Collection<RowDefinition>();
        private readonly Collection<ColumnDefinition> columns = new Collection<ColumnDefinition>();

        public Collection<RowDefinition> RowDefinitions
        {
            get { return rows; }
        }

        public Collection<ColumnDefinition> ColumnDefinitions
        {
            get { return columns; }
        }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        private UIElement child;

        public UIElement Child
        {
            get { return child; }
            set
            {
                UIElement.Adopt(this, child, value);
                child = value;
            }
        }

        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(Border), null);

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public Brush BorderBrush { get; set; }

        public Thickness BorderThickness { get; set; }

        public Thickness Padding { get; set; }

        protected internal override void CollectChildren(List<DependencyObject> children, bool generate)
        {
            if (child != null)
            {
                children.Add(child);
            }
        }
    }

    public sealed class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(String.Empty));

        public TextBlock()
        {
            FontSize = 20.0;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public double FontSize { get; set; }

        public FontWeight FontWeight { get; set; }

        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), null);

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public TextAlignment TextAlignment { get; set; }

        public TextWrapping TextWrapping { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>Setting Text raises TextChanged.</summary>
    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata(String.Empty, OnTextPropertyChanged));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value ?? String.Empty); }
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox box = (TextBox)d;
            EventHandler<TextChangedEventArgs> handler = box.TextChanged;
            if (handler != null)
            {
                handler(box, new TextChangedEventArgs());
            }
        }
    }

    public sealed class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), null);

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Stretch Stretch { get; set; }

        /// <summary>
        /// Nothing loads the Source here, so this event is never raised. Silverlight raises it when
        /// the image cannot be loaded or decoded.
        /// </summary>
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
    }

    public class Button : ButtonBase
    {
    }

    public class Slider : RangeBase
    {
        public Slider()
        {
            Maximum = 10.0;
        }
    }

    /// <summary>No layout: nothing to scroll.</summary>
    public class ScrollViewer : ContentControl
    {
        /// <summary>
        /// These stay 0 here because nothing measures the content. In Silverlight they follow the
        /// content's size and scrolling.
        /// </summary>
        public double VerticalOffset { get; private set; }

        public double HorizontalOffset { get; private set; }

        public double ScrollableHeight { get; private set; }

        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }

        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
    }

    /// <summary>The panel template of an ItemsControl (kept, never used: there is no layout).</summary>
    [ContentProperty("Panel")]
    public sealed class ItemsPanelTemplate : DependencyObject
    {
        public Panel Panel { get; set; }
    }
}
