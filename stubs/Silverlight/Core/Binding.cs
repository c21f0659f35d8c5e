// Stand-in for Silverlight's data binding (System.Windows.Data): a path of one or more
// properties read from Source, ElementName, the templated parent or the DataContext, followed
// through INotifyPropertyChanged; two-way bindings write the target's value back (a TextBox's
// text when it loses focus).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public enum BindingMode
    {
        OneWay = 1,
        OneTime = 2,
        TwoWay = 3
    }

    public enum UpdateSourceTrigger
    {
        Default = 0,
        PropertyChanged = 1,
        Explicit = 3
    }

    public abstract class BindingBase
    {
        public object FallbackValue { get; set; }

        public string StringFormat { get; set; }
    }

    public class Binding : BindingBase
    {
        public Binding()
        {
            Mode = BindingMode.OneWay;
        }

        public Binding(string path) : this()
        {
            Path = new PropertyPath(path);
        }

        public PropertyPath Path { get; set; }

        public object Source { get; set; }

        public string ElementName { get; set; }

        public BindingMode Mode { get; set; }

        public UpdateSourceTrigger UpdateSourceTrigger { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        /// <summary>Set for {TemplateBinding}: the source is the control the template belongs to.</summary>
        internal bool FromTemplatedParent;
    }

    public class BindingExpressionBase
    {
    }

    public class BindingExpression : BindingExpressionBase
    {
        readonly DependencyObject target;
        readonly DependencyProperty property;
        readonly List<INotifyPropertyChanged> listening = new List<INotifyPropertyChanged>();
        object leaf;
        PropertyInfo leafProperty;

        internal BindingExpression(DependencyObject target, DependencyProperty property, Binding binding)
        {
            this.target = target;
            this.property = property;
            Binding = binding;
        }

        internal Binding Binding { get; private set; }

        internal bool UsesDataContext
        {
            get { return Binding.Source == null && Binding.ElementName == null && !Binding.FromTemplatedParent; }
        }

        object Root()
        {
            if (Binding.Source != null)
                return Binding.Source;
            var fe = target as FrameworkElement;
            if (Binding.ElementName != null)
                return fe == null ? null : fe.FindName(Binding.ElementName);
            if (Binding.FromTemplatedParent)
                return fe == null ? null : fe.templatedParent;
            if (fe == null)
                return null;
            if (property == FrameworkElement.DataContextProperty)
                return fe.parent == null ? null : fe.parent.GetValue(FrameworkElement.DataContextProperty);
            return fe.DataContext;
        }

        string[] Steps
        {
            get
            {
                var path = Binding.Path == null ? "" : Binding.Path.Path;
                // Steps are split on dots only, so an indexer step such as [0] is read as a
                // property name and gives null, unlike Silverlight, which indexes.
                return path == "" || path == "." ? new string[0] : path.Split('.');
            }
        }

        /// <summary>Reads the path again and pushes the value to the target.</summary>
        internal void Refresh()
        {
            foreach (var n in listening)
                n.PropertyChanged -= SourceChanged;
            listening.Clear();
            object value = Root();
            leaf = null;
            leafProperty = null;
            foreach (var step in Steps)
            {
                if (value == null)
                    break;
                Listen(value);
                leaf = value;
                leafProperty = value.GetType().GetProperty(step, BindingFlags.Public | BindingFlags.Instance);
                value = leafProperty == null ? null : leafProperty.GetValue(value, null);
            }
            if (value != null)
                Listen(value);
            // StringFormat is never applied in this stub, unlike Silverlight, which formats the
            // bound value with it.
            if (Binding.Converter != null)
                value = Binding.Converter.Convert(value, property.PropertyType, Binding.ConverterParameter, CultureInfo.CurrentCulture);
            else if (value == null && Binding.FallbackValue != null)
                value = Binding.FallbackValue;
            value = XamlReader.ConvertValue(value, property.PropertyType);
            target.settingFromBinding = true;
            try
            {
                target.SetValue(property, value);
            }
            finally
            {
                target.settingFromBinding = false;
            }
        }

        /// <summary>
        /// A OneTime binding still listens and refreshes on every change in this stub, as a OneWay
        /// binding does; in Silverlight it reads its source only once.
        /// </summary>
        void Listen(object value)
        {
            var n = value as INotifyPropertyChanged;
            if (n != null && !listening.Contains(n))
            {
                n.PropertyChanged += SourceChanged;
                listening.Add(n);
            }
        }

        /// <summary>A change of any property on the path, or of all properties (an empty name), reads it again.</summary>
        void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || Steps.Contains(e.PropertyName))
            {
                if (target.CheckAccess())
                    Refresh();
                else
                    target.Dispatcher.BeginInvoke(Refresh);
            }
        }

        /// <summary>The target changed from outside: a two-way binding writes it back, unless the text box waits for focus to leave.</summary>
        internal void TargetChanged()
        {
            if (Binding.Mode != BindingMode.TwoWay)
                return;
            if (target is Controls.TextBox && property == Controls.TextBox.TextProperty && Binding.UpdateSourceTrigger != UpdateSourceTrigger.PropertyChanged)
                return;
            UpdateSource();
        }

        public void UpdateSource()
        {
            if (leafProperty == null || !leafProperty.CanWrite)
                return;
            var value = target.GetValue(property);
            if (Binding.Converter != null)
                value = Binding.Converter.ConvertBack(value, leafProperty.PropertyType, Binding.ConverterParameter, CultureInfo.CurrentCulture);
            try
            {
                value = XamlReader.ConvertValue(value, leafProperty.PropertyType);
            }
            catch (FormatException)
            {
                return;
            }
            leafProperty.SetValue(leaf, value, null);
        }
    }
}
