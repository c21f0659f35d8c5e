// Stand-in for Silverlight's resources, styles and templates (System.Windows and
// System.Windows.Controls): a template keeps its XAML and builds a new tree, with its own name
// scope, each time it is loaded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Xml.Linq;

namespace System.Windows
{
    /// <summary>
    /// Keeps resources by key, styles as setter lists, and templates as XAML that Load turns into a
    /// new element tree on every call.
    /// </summary>
    public class ResourceDictionary : IEnumerable
    {
        readonly Dictionary<object, object> entries = new Dictionary<object, object>();

        internal FrameworkElement Owner;

        public object this[object key]
        {
            get
            {
                object value;
                return entries.TryGetValue(key, out value) ? value : null;
            }
            set { Add(key, value); }
        }

        public int Count
        {
            get { return entries.Count; }
        }

        public void Add(object key, object value)
        {
            // A key already present is overwritten in this stub, unlike Silverlight's Add, which
            // throws ArgumentException.
            entries[key] = value;
            var storyboard = value as Media.Animation.Storyboard;
            if (storyboard != null && Owner != null)
                storyboard.Owner = Owner;
        }

        public bool Contains(object key)
        {
            return entries.ContainsKey(key);
        }

        public void Remove(object key)
        {
            entries.Remove(key);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return entries.GetEnumerator();
        }

        internal IEnumerable<object> Values
        {
            get { return entries.Values; }
        }
    }

    public abstract class SetterBase : DependencyObject
    {
    }

    public sealed class Setter : SetterBase
    {
        /// <summary>The property's name, resolved on the styled element when the style applies.</summary>
        public string Property { get; set; }

        public object Value { get; set; }
    }

    public sealed class SetterBaseCollection : List<SetterBase>
    {
    }

    [ContentProperty("Setters")]
    public sealed class Style : DependencyObject
    {
        public Style()
        {
            Setters = new SetterBaseCollection();
        }

        public Style(Type targetType) : this()
        {
            TargetType = targetType;
        }

        public Type TargetType { get; set; }

        public Style BasedOn { get; set; }

        public SetterBaseCollection Setters { get; private set; }
    }

    public abstract class FrameworkTemplate : DependencyObject
    {
        internal XElement Xaml;
        internal XamlReader.Scope Scope;

        /// <summary>Builds a new tree from the template, its root holding the names of its parts.</summary>
        internal FrameworkElement Load(DependencyObject templatedParent)
        {
            if (Xaml == null)
                return null;
            return (FrameworkElement)XamlReader.LoadTemplate(this, templatedParent);
        }
    }

    public class DataTemplate : FrameworkTemplate
    {
    }

    /// <summary>A data template whose items have children: ItemsSource is read from each item.</summary>
    public class HierarchicalDataTemplate : DataTemplate
    {
        public Binding ItemsSource { get; set; }

        public DataTemplate ItemTemplate { get; set; }
    }

    public sealed class PropertyPath : DependencyObject
    {
        public PropertyPath(string path, params object[] pathParameters)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    public class VisualStateManager : DependencyObject
    {
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            // Always true and changes nothing in this stub, unlike Silverlight, which goes to the
            // named state and returns false when none is found.
            return true;
        }
    }
}

namespace System.Windows.Controls
{
    public sealed class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }
}
