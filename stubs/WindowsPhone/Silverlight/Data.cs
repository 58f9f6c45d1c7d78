// Stand-in for Silverlight's data binding (System.Windows.Data): a Binding is kept on the element's property and evaluated (path over Source or the DataContext, then Converter) when the code reads the property.
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Media;

namespace System.Windows.Data
{
    public enum BindingMode
    {
        OneWay = 1,
        TwoWay = 3
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
    }

    public class Binding : BindingBase
    {
        public Binding()
        {
            Path = new PropertyPath(String.Empty);
            Mode = BindingMode.OneWay;
        }

        public Binding(string path)
            : this()
        {
            Path = new PropertyPath(path ?? String.Empty);
        }

        public PropertyPath Path { get; set; }

        public object Source { get; set; }

        public BindingMode Mode { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }
    }

    public class BindingExpressionBase
    {
        internal BindingExpressionBase()
        {
        }
    }

    /// <summary>A binding set on one property of one object.</summary>
    public sealed class BindingExpression : BindingExpressionBase
    {
        private readonly DependencyObject target;
        private readonly DependencyProperty property;

        internal BindingExpression(Binding binding, DependencyObject target, DependencyProperty property)
        {
            ParentBinding = binding;
            this.target = target;
            this.property = property;
        }

        public Binding ParentBinding { get; private set; }

        /// <summary>The object the path starts from: Source, else the target's DataContext.</summary>
        private object DataItem
        {
            get
            {
                if (ParentBinding.Source != null)
                {
                    return ParentBinding.Source;
                }
                FrameworkElement element = target as FrameworkElement;
                return element == null ? null : element.DataContext;
            }
        }

        /// <summary>Writes the value back to the source (TwoWay).</summary>
        internal void UpdateSource(object value)
        {
            object item = DataItem;
            string[] parts = Parts();
            if (item == null || parts.Length == 0)
            {
                return;
            }
            for (int i = 0; i < parts.Length - 1 && item != null; i++)
            {
                item = Read(item, parts[i]);
            }
            if (item == null)
            {
                return;
            }
            PropertyInfo info = item.GetType().GetProperty(parts[parts.Length - 1]);
            if (info == null || !info.CanWrite)
            {
                return;
            }
            object converted = value;
            if (ParentBinding.Converter != null)
            {
                converted = ParentBinding.Converter.ConvertBack(value, info.PropertyType, ParentBinding.ConverterParameter, CultureInfo.CurrentCulture);
            }
            info.SetValue(item, ValueConversion.To(converted, info.PropertyType), null);
        }

        internal bool TryGetValue(out object value)
        {
            value = null;
            object item = DataItem;
            // With no Source and no DataContext this returns false, and GetValue falls back to the
            // stored local value. In Silverlight the binding replaces the local value, so the
            // property would show its default or fallback value.
            if (item == null)
            {
                return false;
            }
            try
            {
                foreach (string part in Parts())
                {
                    if (item == null)
                    {
                        break;
                    }
                    item = Read(item, part);
                }
                if (ParentBinding.Converter != null)
                {
                    item = ParentBinding.Converter.Convert(item, property.PropertyType, ParentBinding.ConverterParameter, CultureInfo.CurrentCulture);
                }
                value = ValueConversion.To(item, property.PropertyType);
                return true;
            }
            catch (Exception)
            {
                // A property name that is not found also lands here and gives the local value.
                // Silverlight uses the fallback or default value instead.
                return false;
            }
        }

        private string[] Parts()
        {
            string path = ParentBinding.Path == null ? String.Empty : ParentBinding.Path.Path.Trim();
            if (path.Length == 0 || path == ".")
            {
                return new string[0];
            }
            // Paths are split on dots only, so an indexer such as [0] or a parenthesized attached
            // property fails in Read. Silverlight's PropertyPath accepts both.
            return path.Split('.');
        }

        private static object Read(object item, string name)
        {
            PropertyInfo info = item.GetType().GetProperty(name.Trim());
            if (info == null)
            {
                throw new ArgumentException("No property " + name + " on " + item.GetType().Name);
            }
            return info.GetValue(item, null);
        }
    }

    public static class BindingOperations
    {
        public static BindingExpressionBase SetBinding(DependencyObject target, DependencyProperty dp, BindingBase binding)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            return target.SetBindingCore(dp, (Binding)binding);
        }
    }
}

namespace System.Windows
{
    /// <summary>Converts a bound value to a property's type: as is when it fits, strings to enums/Color/brush/numbers, IConvertible values, else the type's default.</summary>
    internal static class ValueConversion
    {
        internal static object To(object value, Type type)
        {
            if (type == null || type == typeof(object))
            {
                return value;
            }
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                return To(value, underlying);
            }
            if (type == typeof(string))
            {
                return value.ToString();
            }
            string text = value as string;
            try
            {
                if (text != null && type.IsEnum)
                {
                    return Enum.Parse(type, text, true);
                }
                if (text != null && type == typeof(Color))
                {
                    return Color.Parse(text);
                }
                if (text != null && (type == typeof(Brush) || type == typeof(SolidColorBrush)))
                {
                    return new SolidColorBrush(Color.Parse(text));
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                {
                    return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                }
            }
            catch (FormatException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (InvalidCastException)
            {
            }
            catch (OverflowException)
            {
            }
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}
