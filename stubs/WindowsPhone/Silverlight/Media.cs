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
    /// <summary>
    /// Drawing types cut down to value holders. Colors parse from hex or from the few names in
    /// Colors, and brushes, transforms and projections only store what they are given.
    /// VisualTreeHelper returns logical children, or generated item containers, instead of a visual
    /// tree.
    /// </summary>
    public enum Stretch
    {
        /// <summary>
        /// Uniform is value 0 here. Silverlight's Stretch also has None (value 0) and Fill, so a
        /// default Stretch differs.
        /// </summary>
        Uniform,
        UniformToFill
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

    /// <summary>
    /// Only four names, so Color.Parse throws FormatException for other Silverlight color names
    /// such as Red or Blue.
    /// </summary>
    public sealed class Colors
    {
        private Colors()
        {
        }

        public static Color Black { get { return Color.FromArgb(0xFF, 0x00, 0x00, 0x00); } }
        public static Color Gray { get { return Color.FromArgb(0xFF, 0x80, 0x80, 0x80); } }
        public static Color Transparent { get { return Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF); } }
        public static Color White { get { return Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF); } }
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
        /// <summary>
        /// A plain property that starts at 0 here, whereas a Silverlight brush's Opacity defaults
        /// to 1.
        /// </summary>
        public double Opacity { get; set; }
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

    public sealed class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }

        public Stretch Stretch { get; set; }
    }

    /// <summary>Something an Image can show.</summary>
    public abstract class ImageSource : DependencyObject
    {
        internal ImageSource()
        {
        }
    }

    /// <summary>(RecentItems) a bitmap to a MemoryStream of its encoded bytes (null when it has none).</summary>
    public class ImageSourceConverter : TypeConverter
    {
        /// <summary>
        /// Ignores destinationType and accepts only a BitmapSource, while Silverlight's
        /// ImageSourceConverter turns text and URIs into an ImageSource.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            BitmapSource bitmap = value as BitmapSource;
            byte[] bytes = bitmap == null ? null : bitmap.GetEncodedBytes();
            return bytes == null ? null : new MemoryStream(bytes);
        }
    }

    public abstract class Transform : DependencyObject
    {
    }

    public sealed class CompositeTransform : Transform
    {
        public double TranslateX { get; set; }
    }

    public abstract class Projection : DependencyObject
    {
    }

    public sealed class PlaneProjection : Projection
    {
        public static readonly DependencyProperty RotationXProperty =
            DependencyProperty.Register("RotationX", typeof(double), typeof(PlaneProjection), null);

        public double RotationX
        {
            get { return (double)GetValue(RotationXProperty); }
            set { SetValue(RotationXProperty, value); }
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
