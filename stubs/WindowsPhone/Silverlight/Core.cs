// Stand-in for Silverlight's dependency property system (System.Windows.dll): a value store per object, attached values, change callbacks, bindings kept per property.
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue)
            : this(defaultValue, null)
        {
        }

        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback)
            : this(null, propertyChangedCallback)
        {
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }

        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public sealed class DependencyPropertyChangedEventArgs : EventArgs
    {
        internal DependencyPropertyChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }

    public sealed class DependencyProperty
    {
        private readonly PropertyMetadata metadata;

        private DependencyProperty(Type propertyType, PropertyMetadata metadata)
        {
            PropertyType = propertyType;
            this.metadata = metadata;
        }

        public Type PropertyType { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            // The name and owner type are dropped here, so nothing is registered by name.
            // Silverlight records each property against its owner type.
            return new DependencyProperty(propertyType, typeMetadata);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return new DependencyProperty(propertyType, defaultMetadata);
        }

        internal PropertyChangedCallback Callback
        {
            get { return metadata == null ? null : metadata.PropertyChangedCallback; }
        }

        internal object DefaultValue
        {
            get
            {
                if (metadata != null && metadata.DefaultValue != null)
                {
                    return metadata.DefaultValue;
                }
                return PropertyType.IsValueType ? Activator.CreateInstance(PropertyType) : null;
            }
        }
    }

    /// <summary>Keeps property values (attached ones too) and the bindings set on them. Every object shares the one UI dispatcher.</summary>
    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        private Dictionary<DependencyProperty, BindingExpression> bindings;

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.UI; }
        }

        public bool CheckAccess()
        {
            return Dispatcher.CheckAccess();
        }

        /// <summary>The bound value when a binding is set (evaluated now), else the local value, else the inherited or default value.</summary>
        public object GetValue(DependencyProperty dp)
        {
            if (dp == null)
            {
                throw new ArgumentNullException("dp");
            }
            BindingExpression expression = GetBindingExpressionCore(dp);
            if (expression != null)
            {
                object bound;
                if (expression.TryGetValue(out bound))
                {
                    return bound;
                }
            }
            object value;
            lock (values)
            {
                if (values.TryGetValue(dp, out value))
                {
                    return value;
                }
            }
            return GetUnsetValue(dp);
        }

        /// <summary>Stores a local value and calls the property's changed callback when the value differs. A TwoWay binding writes the value back to its source; any other binding is dropped.</summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            if (dp == null)
            {
                throw new ArgumentNullException("dp");
            }
            BindingExpression expression = GetBindingExpressionCore(dp);
            if (expression != null)
            {
                if (expression.ParentBinding.Mode == BindingMode.TwoWay)
                {
                    // The source is written at once on every set. In Silverlight, a TwoWay binding
                    // on TextBox.Text updates its source only when the box loses focus.
                    expression.UpdateSource(value);
                }
                else
                {
                    RemoveBinding(dp);
                }
            }
            object old = GetValue(dp);
            lock (values)
            {
                // The value is stored without a type check. Silverlight throws ArgumentException
                // for a value that does not fit the property type.
                values[dp] = value;
            }
            OnValueChanged(dp, old, value);
        }

        /// <summary>The value when none is set locally: FrameworkElement inherits DataContext here.</summary>
        internal virtual object GetUnsetValue(DependencyProperty dp)
        {
            return dp.DefaultValue;
        }

        internal BindingExpression SetBindingCore(DependencyProperty dp, Binding binding)
        {
            if (dp == null)
            {
                throw new ArgumentNullException("dp");
            }
            if (binding == null)
            {
                throw new ArgumentNullException("binding");
            }
            object old = GetValue(dp);
            BindingExpression expression = new BindingExpression(binding, this, dp);
            lock (values)
            {
                if (bindings == null)
                {
                    bindings = new Dictionary<DependencyProperty, BindingExpression>();
                }
                bindings[dp] = expression;
            }
            // The callback runs only here and in SetValue. A later change in the source or
            // DataContext calls nothing, while Silverlight listens to INotifyPropertyChanged and
            // updates the target.
            OnValueChanged(dp, old, GetValue(dp));
            return expression;
        }

        internal BindingExpression GetBindingExpressionCore(DependencyProperty dp)
        {
            lock (values)
            {
                BindingExpression expression;
                if (bindings != null && bindings.TryGetValue(dp, out expression))
                {
                    return expression;
                }
            }
            return null;
        }

        private void RemoveBinding(DependencyProperty dp)
        {
            lock (values)
            {
                if (bindings != null)
                {
                    bindings.Remove(dp);
                }
            }
        }

        private void OnValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            if (Object.Equals(oldValue, newValue))
            {
                return;
            }
            PropertyChangedCallback callback = dp.Callback;
            if (callback != null)
            {
                callback(this, new DependencyPropertyChangedEventArgs(oldValue, newValue));
            }
        }
    }

    /// <summary>The application's deployment; only its Dispatcher (the UI thread) is used.</summary>
    public sealed class Deployment : DependencyObject
    {
        private static readonly Deployment current = new Deployment();

        private Deployment()
        {
        }

        public static Deployment Current
        {
            get { return current; }
        }
    }
}
