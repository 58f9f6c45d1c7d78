// Stand-in for Silverlight's System.Windows.Controls (System.Windows.dll): controls as property holders that raise their events and keep their logical children. No layout, no drawing, no templates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows
{
    /// <summary>A collection of elements owned by a parent element.</summary>
    public abstract class PresentationFrameworkCollection<T> : Collection<T>
    {
        internal PresentationFrameworkCollection()
        {
        }
    }
}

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
        Multiple,
        Extended
    }

    public enum ScrollBarVisibility
    {
        Disabled,
        Auto,
        Hidden,
        Visible
    }

    public sealed class UIElementCollection : PresentationFrameworkCollection<UIElement>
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
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems ?? new object[0];
            AddedItems = addedItems ?? new object[0];
        }

        public IList AddedItems { get; private set; }

        public IList RemovedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    /// <summary>Base of controls. Focus() moves the focus here: LostFocus on the previous element, GotFocus on this one (both bubble).</summary>
    public abstract class Control : FrameworkElement
    {
        private static Control focused;

        protected Control()
        {
            IsEnabled = true;
            IsTabStop = true;
            FontSize = 20.0;
        }

        public Brush Background { get; set; }

        public Brush Foreground { get; set; }

        public Brush BorderBrush { get; set; }

        public Thickness BorderThickness { get; set; }

        public Thickness Padding { get; set; }

        public double FontSize { get; set; }

        public FontFamily FontFamily { get; set; }

        public FontWeight FontWeight { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsTabStop { get; set; }

        public int TabIndex { get; set; }

        public HorizontalAlignment HorizontalContentAlignment { get; set; }

        public VerticalAlignment VerticalContentAlignment { get; set; }

        /// <summary>The control that has the focus, if any.</summary>
        public static Control FocusedElement
        {
            get { return focused; }
        }

        public bool Focus()
        {
            if (!IsEnabled || Visibility != Visibility.Visible)
            {
                return false;
            }
            Control old = focused;
            if (old == this)
            {
                return true;
            }
            focused = this;
            if (old != null)
            {
                old.RaiseLostFocus();
            }
            RaiseGotFocus();
            return true;
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(OnContentPropertyChanged));

        public ContentControl()
        {
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public DataTemplate ContentTemplate { get; set; }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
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
            ContentControl control = (ContentControl)d;
            UIElement.Adopt(control, e.OldValue, e.NewValue);
            control.OnContentChanged(e.OldValue, e.NewValue);
        }
    }

    /// <summary>The container ItemsControl makes for an item.</summary>
    [ContentProperty("Content")]
    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter), new PropertyMetadata(OnContentPropertyChanged));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public DataTemplate ContentTemplate { get; set; }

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

        public UserControl()
        {
        }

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

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty =
            DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), null);

        public static readonly DependencyProperty TopProperty =
            DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), null);

        public static readonly DependencyProperty ZIndexProperty =
            DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), null);

        public static double GetLeft(UIElement element)
        {
            return (double)element.GetValue(LeftProperty);
        }

        public static void SetLeft(UIElement element, double length)
        {
            element.SetValue(LeftProperty, length);
        }

        public static double GetTop(UIElement element)
        {
            return (double)element.GetValue(TopProperty);
        }

        public static void SetTop(UIElement element, double length)
        {
            element.SetValue(TopProperty, length);
        }

        public static int GetZIndex(UIElement element)
        {
            return (int)element.GetValue(ZIndexProperty);
        }

        public static void SetZIndex(UIElement element, int value)
        {
            element.SetValue(ZIndexProperty, value);
        }
    }

    public class RowDefinition : DependencyObject
    {
        public RowDefinition()
        {
            Height = new GridLength(1.0, GridUnitType.Star);
        }

        public GridLength Height { get; set; }

        public double MinHeight { get; set; }

        public double MaxHeight { get; set; }

        public double ActualHeight
        {
            get { return 0.0; }
        }
    }

    public class ColumnDefinition : DependencyObject
    {
        public ColumnDefinition()
        {
            Width = new GridLength(1.0, GridUnitType.Star);
        }

        public GridLength Width { get; set; }

        public double MinWidth { get; set; }

        public double MaxWidth { get; set; }

        public double ActualWidth
        {
            get { return 0.0; }
        }
    }

    public sealed class RowDefinitionCollection : PresentationFrameworkCollection<RowDefinition>
    {
    }

    public sealed class ColumnDefinitionCollection : PresentationFrameworkCollection<ColumnDefinition>
    {
    }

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

        private readonly RowDefinitionCollection rows = new RowDefinitionCollection();
        private readonly ColumnDefinitionCollection columns = new ColumnDefinitionCollection();

        public RowDefinitionCollection RowDefinitions
        {
            get { return rows; }
        }

        public ColumnDefinitionCollection ColumnDefinitions
        {
            get { return columns; }
        }

        public bool ShowGridLines { get; set; }

        public static int GetRow(FrameworkElement element)
        {
            return (int)element.GetValue(RowProperty);
        }

        public static void SetRow(FrameworkElement element, int value)
        {
            element.SetValue(RowProperty, value);
        }

        public static int GetColumn(FrameworkElement element)
        {
            return (int)element.GetValue(ColumnProperty);
        }

        public static void SetColumn(FrameworkElement element, int value)
        {
            element.SetValue(ColumnProperty, value);
        }

        public static int GetRowSpan(FrameworkElement element)
        {
            return (int)element.GetValue(RowSpanProperty);
        }

        public static void SetRowSpan(FrameworkElement element, int value)
        {
            element.SetValue(RowSpanProperty, value);
        }

        public static int GetColumnSpan(FrameworkElement element)
        {
            return (int)element.GetValue(ColumnSpanProperty);
        }

        public static void SetColumnSpan(FrameworkElement element, int value)
        {
            element.SetValue(ColumnSpanProperty, value);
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

        public Brush Background { get; set; }

        public Brush BorderBrush { get; set; }

        public Thickness BorderThickness { get; set; }

        public CornerRadius CornerRadius { get; set; }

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

        public FontFamily FontFamily { get; set; }

        public FontWeight FontWeight { get; set; }

        public Brush Foreground { get; set; }

        public TextAlignment TextAlignment { get; set; }

        public TextWrapping TextWrapping { get; set; }

        public Thickness Padding { get; set; }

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

        public int MaxLength { get; set; }

        public bool AcceptsReturn { get; set; }

        public bool IsReadOnly { get; set; }

        public TextWrapping TextWrapping { get; set; }

        public TextAlignment TextAlignment { get; set; }

        public int SelectionStart { get; set; }

        public int SelectionLength { get; set; }

        public event TextChangedEventHandler TextChanged;

        public void Select(int start, int length)
        {
            SelectionStart = start;
            SelectionLength = length;
        }

        public void SelectAll()
        {
            Select(0, Text.Length);
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox box = (TextBox)d;
            TextChangedEventHandler handler = box.TextChanged;
            if (handler != null)
            {
                TextChangedEventArgs args = new TextChangedEventArgs();
                args.OriginalSource = box;
                handler(box, args);
            }
        }
    }

    public sealed class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), null);

        public Image()
        {
            Stretch = Stretch.Uniform;
        }

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Stretch Stretch { get; set; }

        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        public event EventHandler<RoutedEventArgs> ImageOpened;

        /// <summary>For the host and tests: raises ImageFailed.</summary>
        public void RaiseImageFailed(Exception error)
        {
            EventHandler<ExceptionRoutedEventArgs> handler = ImageFailed;
            if (handler != null)
            {
                ExceptionRoutedEventArgs e = new ExceptionRoutedEventArgs(error);
                e.OriginalSource = this;
                handler(this, e);
            }
        }
    }

    public class Button : ButtonBase
    {
    }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }

        public string TargetName { get; set; }
    }

    public class CheckBox : ToggleButton
    {
    }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }
    }

    public class Slider : RangeBase
    {
        public Slider()
        {
            Maximum = 10.0;
            SmallChange = 0.1;
            LargeChange = 1.0;
        }

        public Orientation Orientation { get; set; }

        public bool IsDirectionReversed { get; set; }
    }

    public class ProgressBar : RangeBase
    {
        public ProgressBar()
        {
            Maximum = 100.0;
        }

        public bool IsIndeterminate { get; set; }
    }

    public class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty =
            DependencyProperty.RegisterAttached("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Visible));

        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty =
            DependencyProperty.RegisterAttached("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Disabled));

        public double VerticalOffset { get; private set; }

        public double HorizontalOffset { get; private set; }

        /// <summary>No layout: nothing to scroll.</summary>
        public double ScrollableHeight
        {
            get { return 0.0; }
        }

        public double ScrollableWidth
        {
            get { return 0.0; }
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); }
            set { SetValue(VerticalScrollBarVisibilityProperty, value); }
        }

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); }
            set { SetValue(HorizontalScrollBarVisibilityProperty, value); }
        }

        public static ScrollBarVisibility GetVerticalScrollBarVisibility(DependencyObject element)
        {
            return (ScrollBarVisibility)element.GetValue(VerticalScrollBarVisibilityProperty);
        }

        public static void SetVerticalScrollBarVisibility(DependencyObject element, ScrollBarVisibility value)
        {
            element.SetValue(VerticalScrollBarVisibilityProperty, value);
        }

        public static ScrollBarVisibility GetHorizontalScrollBarVisibility(DependencyObject element)
        {
            return (ScrollBarVisibility)element.GetValue(HorizontalScrollBarVisibilityProperty);
        }

        public static void SetHorizontalScrollBarVisibility(DependencyObject element, ScrollBarVisibility value)
        {
            element.SetValue(HorizontalScrollBarVisibilityProperty, value);
        }

        public void ScrollToVerticalOffset(double offset)
        {
            VerticalOffset = offset;
        }

        public void ScrollToHorizontalOffset(double offset)
        {
            HorizontalOffset = offset;
        }
    }

    /// <summary>The panel template of an ItemsControl (kept, never used: there is no layout).</summary>
    [ContentProperty("Panel")]
    public sealed class ItemsPanelTemplate : FrameworkTemplate
    {
        public Panel Panel { get; set; }
    }
}
