// Stand-in for Silverlight's dependency-property system (System.Windows): a value store with
// defaults, change callbacks, inherited values (DataContext) and bindings.
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) { PropertyChangedCallback = propertyChangedCallback; }

        public object DefaultValue { get; set; }

        public PropertyChangedCallback PropertyChangedCallback { get; set; }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }

    public class DependencyProperty
    {
        public static readonly object UnsetValue = new object();

        static readonly Dictionary<Tuple<Type, string>, DependencyProperty> registered = new Dictionary<Tuple<Type, string>, DependencyProperty>();

        internal string Name;
        internal Type PropertyType;
        internal Type OwnerType;
        internal PropertyMetadata Metadata;
        internal bool Inherits;

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            var dp = new DependencyProperty { Name = name, PropertyType = propertyType, OwnerType = ownerType, Metadata = typeMetadata };
            lock (registered)
                registered[Tuple.Create(ownerType, name)] = dp;
            return dp;
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Register(name, propertyType, ownerType, defaultMetadata);
        }

        internal object DefaultValue
        {
            get
            {
                if (Metadata != null && Metadata.DefaultValue != null)
                    return Metadata.DefaultValue;
                return PropertyType.IsValueType && Nullable.GetUnderlyingType(PropertyType) == null ? Activator.CreateInstance(PropertyType) : null;
            }
        }

        /// <summary>Finds the property registered under this name by the type or one of its bases.</summary>
        internal static DependencyProperty Find(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                lock (registered)
                {
                    DependencyProperty dp;
                    if (registered.TryGetValue(Tuple.Create(t, name), out dp))
                        return dp;
                }
            }
            return null;
        }

        public override string ToString() { return OwnerType.Name + "." + Name; }
    }

    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        internal Dictionary<DependencyProperty, BindingExpression> bindings;
        internal bool settingFromBinding;

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.Current; }
        }

        public bool CheckAccess()
        {
            return Dispatcher.CheckAccess();
        }

        /// <summary>The element whose value an inherited property falls back to.</summary>
        internal virtual DependencyObject InheritanceParent
        {
            get { return null; }
        }

        /// <summary>
        /// GetValue and SetValue make no thread check in this stub; Silverlight throws when they
        /// are called from a thread other than the object's dispatcher.
        /// </summary>
        public object GetValue(DependencyProperty dp)
        {
            object value;
            if (values.TryGetValue(dp, out value))
                return value;
            if (dp.Inherits && InheritanceParent != null)
                return InheritanceParent.GetValue(dp);
            return dp.DefaultValue;
        }

        /// <summary>
        /// A bound property gives its current value here, unlike Silverlight, which gives the
        /// BindingExpression for a bound property.
        /// </summary>
        public object ReadLocalValue(DependencyProperty dp)
        {
            object value;
            return values.TryGetValue(dp, out value) ? value : DependencyProperty.UnsetValue;
        }

        internal bool HasLocalValue(DependencyProperty dp)
        {
            return values.ContainsKey(dp);
        }

        /// <summary>
        /// The value's type is not checked against the property's type in this stub, unlike
        /// Silverlight, which throws for a value of the wrong type.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            BindingExpression expression;
            if (!settingFromBinding && bindings != null && bindings.TryGetValue(dp, out expression))
            {
                if (expression.Binding.Mode != BindingMode.TwoWay)
                    bindings.Remove(dp);
            }
            var old = GetValue(dp);
            values[dp] = value;
            if (!Equals(old, value))
                RaisePropertyChanged(dp, old, value);
        }

        internal void RaisePropertyChanged(DependencyProperty dp, object old, object value)
        {
            var args = new DependencyPropertyChangedEventArgs(dp, old, value);
            OnPropertyChanged(args);
            if (dp.Metadata != null && dp.Metadata.PropertyChangedCallback != null)
                dp.Metadata.PropertyChangedCallback(this, args);
            BindingExpression expression;
            if (!settingFromBinding && bindings != null && bindings.TryGetValue(dp, out expression))
                expression.TargetChanged();
        }

        internal virtual void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        internal BindingExpression FindBindingExpression(DependencyProperty dp)
        {
            BindingExpression expression = null;
            if (bindings != null)
                bindings.TryGetValue(dp, out expression);
            return expression;
        }

        internal void SetBindingExpression(DependencyProperty dp, BindingExpression expression)
        {
            if (bindings == null)
                bindings = new Dictionary<DependencyProperty, BindingExpression>();
            bindings[dp] = expression;
            expression.Refresh();
        }

        /// <summary>Re-reads the bindings that take their source from the DataContext.</summary>
        internal void RefreshContextBindings()
        {
            if (bindings == null)
                return;
            foreach (var expression in new List<BindingExpression>(bindings.Values))
                if (expression.UsesDataContext)
                    expression.Refresh();
        }
    }
}
