// Stand-in for Silverlight's System.Windows.Media: colors and brushes, transforms and projections as value holders, ImageSource, and VisualTreeHelper over the logical tree.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace System.Windows.Media
{
    public enum Stretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill
    }

    public enum AlignmentX
    {
        Left,
        Center,
        Right
    }

    public enum AlignmentY
    {
        Top,
        Center,
        Bottom
    }

    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            Color c = new Color();
            c.A = a;
            c.R = r;
            c.G = g;
            c.B = b;
            return c;
        }

        /// <summary>"#AARRGGBB", "#RRGGBB", "#ARGB", "#RGB" or a name of Colors.</summary>
        internal static Color Parse(string text)
        {
            string s = text.Trim();
            if (s.StartsWith("#", StringComparison.Ordinal))
            {
                string hex = s.Substring(1);
                if (hex.Length == 3 || hex.Length == 4)
                {
                    string wide = String.Empty;
                    foreach (char ch in hex)
                    {
                        wide += new string(ch, 2);
                    }
                    hex = wide;
                }
                if (hex.Length == 6)
                {
                    hex = "FF" + hex;
                }
                if (hex.Length != 8)
                {
                    throw new FormatException("Bad color " + text);
                }
                uint argb = UInt32.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            PropertyInfo named = typeof(Colors).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (named == null)
            {
                throw new FormatException("Bad color " + text);
            }
            return (Color)named.GetValue(null, null);
        }

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Color))
            {
                return false;
            }
            Color other = (Color)obj;
            return other.A == A && other.R == R && other.G == G && other.B == B;
        }

        public override int GetHashCode()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        public static bool operator ==(Color color1, Color color2)
        {
            return color1.Equals(color2);
        }

        public static bool operator !=(Color color1, Color color2)
        {
            return !color1.Equals(color2);
        }
    }

    public sealed class Colors
    {
        private Colors()
        {
        }

        public static Color Black { get { return Color.FromArgb(0xFF, 0x00, 0x00, 0x00); } }
        public static Color Blue { get { return Color.FromArgb(0xFF, 0x00, 0x00, 0xFF); } }
        public static Color Brown { get { return Color.FromArgb(0xFF, 0xA5, 0x2A, 0x2A); } }
        public static Color Cyan { get { return Color.FromArgb(0xFF, 0x00, 0xFF, 0xFF); } }
        public static Color DarkGray { get { return Color.FromArgb(0xFF, 0xA9, 0xA9, 0xA9); } }
        public static Color Gray { get { return Color.FromArgb(0xFF, 0x80, 0x80, 0x80); } }
        public static Color Green { get { return Color.FromArgb(0xFF, 0x00, 0x80, 0x00); } }
        public static Color LightGray { get { return Color.FromArgb(0xFF, 0xD3, 0xD3, 0xD3); } }
        public static Color Magenta { get { return Color.FromArgb(0xFF, 0xFF, 0x00, 0xFF); } }
        public static Color Orange { get { return Color.FromArgb(0xFF, 0xFF, 0xA5, 0x00); } }
        public static Color Purple { get { return Color.FromArgb(0xFF, 0x80, 0x00, 0x80); } }
        public static Color Red { get { return Color.FromArgb(0xFF, 0xFF, 0x00, 0x00); } }
        public static Color Transparent { get { return Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF); } }
        public static Color White { get { return Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF); } }
        public static Color Yellow { get { return Color.FromArgb(0xFF, 0xFF, 0xFF, 0x00); } }
    }

    public sealed class FontFamily
    {
        public FontFamily(string familyName)
        {
            Source = familyName;
        }

        public string Source { get; private set; }

        public override string ToString()
        {
            return Source;
        }
    }

    public abstract class Brush : DependencyObject
    {
        protected Brush()
        {
            Opacity = 1.0;
        }

        public double Opacity { get; set; }

        public Transform Transform { get; set; }
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }

        public override string ToString()
        {
            return Color.ToString();
        }
    }

    public abstract class TileBrush : Brush
    {
        protected TileBrush()
        {
            Stretch = Stretch.Fill;
            AlignmentX = AlignmentX.Center;
            AlignmentY = AlignmentY.Center;
        }

        public Stretch Stretch { get; set; }

        public AlignmentX AlignmentX { get; set; }

        public AlignmentY AlignmentY { get; set; }
    }

    public sealed class ImageBrush : TileBrush
    {
        public ImageSource ImageSource { get; set; }

        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
    }

    /// <summary>Something an Image can show.</summary>
    public abstract class ImageSource : DependencyObject
    {
        internal ImageSource()
        {
        }
    }

    /// <summary>Converts a path string to a BitmapImage; and (RecentItems) a bitmap to a MemoryStream of its JPEG/encoded bytes (null when it has none).</summary>
    public class ImageSourceConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || sourceType == typeof(Uri);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(MemoryStream) || destinationType == typeof(Stream) || destinationType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            Uri uri = value as Uri;
            if (uri == null && value is string)
            {
                uri = new Uri((string)value, UriKind.RelativeOrAbsolute);
            }
            return uri == null ? null : new BitmapImage(uri);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(MemoryStream) || destinationType == typeof(Stream))
            {
                BitmapSource bitmap = value as BitmapSource;
                if (bitmap == null)
                {
                    return null;
                }
                byte[] bytes = bitmap.GetEncodedBytes();
                return bytes == null ? null : new MemoryStream(bytes);
            }
            if (destinationType == typeof(string))
            {
                BitmapImage image = value as BitmapImage;
                return image != null && image.UriSource != null ? image.UriSource.OriginalString : null;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    public abstract class CacheMode : DependencyObject
    {
    }

    public sealed class BitmapCache : CacheMode
    {
    }

    public abstract class GeneralTransform : DependencyObject
    {
    }

    public abstract class Transform : GeneralTransform
    {
    }

    public sealed class CompositeTransform : Transform
    {
        public static readonly DependencyProperty TranslateXProperty = Double("TranslateX", 0.0);
        public static readonly DependencyProperty TranslateYProperty = Double("TranslateY", 0.0);
        public static readonly DependencyProperty ScaleXProperty = Double("ScaleX", 1.0);
        public static readonly DependencyProperty ScaleYProperty = Double("ScaleY", 1.0);
        public static readonly DependencyProperty RotationProperty = Double("Rotation", 0.0);
        public static readonly DependencyProperty SkewXProperty = Double("SkewX", 0.0);
        public static readonly DependencyProperty SkewYProperty = Double("SkewY", 0.0);
        public static readonly DependencyProperty CenterXProperty = Double("CenterX", 0.0);
        public static readonly DependencyProperty CenterYProperty = Double("CenterY", 0.0);

        public double TranslateX
        {
            get { return (double)GetValue(TranslateXProperty); }
            set { SetValue(TranslateXProperty, value); }
        }

        public double TranslateY
        {
            get { return (double)GetValue(TranslateYProperty); }
            set { SetValue(TranslateYProperty, value); }
        }

        public double ScaleX
        {
            get { return (double)GetValue(ScaleXProperty); }
            set { SetValue(ScaleXProperty, value); }
        }

        public double ScaleY
        {
            get { return (double)GetValue(ScaleYProperty); }
            set { SetValue(ScaleYProperty, value); }
        }

        public double Rotation
        {
            get { return (double)GetValue(RotationProperty); }
            set { SetValue(RotationProperty, value); }
        }

        public double SkewX
        {
            get { return (double)GetValue(SkewXProperty); }
            set { SetValue(SkewXProperty, value); }
        }

        public double SkewY
        {
            get { return (double)GetValue(SkewYProperty); }
            set { SetValue(SkewYProperty, value); }
        }

        public double CenterX
        {
            get { return (double)GetValue(CenterXProperty); }
            set { SetValue(CenterXProperty, value); }
        }

        public double CenterY
        {
            get { return (double)GetValue(CenterYProperty); }
            set { SetValue(CenterYProperty, value); }
        }

        private static DependencyProperty Double(string name, double defaultValue)
        {
            return DependencyProperty.Register(name, typeof(double), typeof(CompositeTransform), new PropertyMetadata(defaultValue));
        }
    }

    public sealed class TranslateTransform : Transform
    {
        public double X { get; set; }

        public double Y { get; set; }
    }

    public sealed class ScaleTransform : Transform
    {
        public ScaleTransform()
        {
            ScaleX = 1.0;
            ScaleY = 1.0;
        }

        public double ScaleX { get; set; }

        public double ScaleY { get; set; }

        public double CenterX { get; set; }

        public double CenterY { get; set; }
    }

    public sealed class RotateTransform : Transform
    {
        public double Angle { get; set; }

        public double CenterX { get; set; }

        public double CenterY { get; set; }
    }

    public abstract class Projection : DependencyObject
    {
    }

    public sealed class PlaneProjection : Projection
    {
        public static readonly DependencyProperty RotationXProperty = Double("RotationX", 0.0);
        public static readonly DependencyProperty RotationYProperty = Double("RotationY", 0.0);
        public static readonly DependencyProperty RotationZProperty = Double("RotationZ", 0.0);
        public static readonly DependencyProperty CenterOfRotationXProperty = Double("CenterOfRotationX", 0.5);
        public static readonly DependencyProperty CenterOfRotationYProperty = Double("CenterOfRotationY", 0.5);

        public double RotationX
        {
            get { return (double)GetValue(RotationXProperty); }
            set { SetValue(RotationXProperty, value); }
        }

        public double RotationY
        {
            get { return (double)GetValue(RotationYProperty); }
            set { SetValue(RotationYProperty, value); }
        }

        public double RotationZ
        {
            get { return (double)GetValue(RotationZProperty); }
            set { SetValue(RotationZProperty, value); }
        }

        public double CenterOfRotationX
        {
            get { return (double)GetValue(CenterOfRotationXProperty); }
            set { SetValue(CenterOfRotationXProperty, value); }
        }

        public double CenterOfRotationY
        {
            get { return (double)GetValue(CenterOfRotationYProperty); }
            set { SetValue(CenterOfRotationYProperty, value); }
        }

        private static DependencyProperty Double(string name, double defaultValue)
        {
            return DependencyProperty.Register(name, typeof(double), typeof(PlaneProjection), new PropertyMetadata(defaultValue));
        }
    }

    public sealed class PointCollection : Collection<Point>
    {
    }

    /// <summary>Walks the logical tree: content, children, child, item containers (made on demand; no control templates). Out of range reads as null.</summary>
    public static class VisualTreeHelper
    {
        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            System.Windows.Controls.ItemsControl items = reference as System.Windows.Controls.ItemsControl;
            if (items != null)
            {
                return items.ItemContainerGenerator.ContainerFromIndex(childIndex);
            }
            List<DependencyObject> children = ChildrenOf(reference);
            return childIndex >= 0 && childIndex < children.Count ? children[childIndex] : null;
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            System.Windows.Controls.ItemsControl items = reference as System.Windows.Controls.ItemsControl;
            if (items != null)
            {
                return items.Items.Count;
            }
            return ChildrenOf(reference).Count;
        }

        public static DependencyObject GetParent(DependencyObject reference)
        {
            return FrameworkElement.ParentOf(reference);
        }

        private static List<DependencyObject> ChildrenOf(DependencyObject reference)
        {
            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }
            List<DependencyObject> children = new List<DependencyObject>();
            UIElement element = reference as UIElement;
            if (element != null)
            {
                element.CollectChildren(children, true);
            }
            return children;
        }
    }
}
