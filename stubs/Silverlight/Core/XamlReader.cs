// Stand-in for Silverlight's XAML reader (System.Windows.Markup), behind Application.LoadComponent:
// builds the element tree of an embedded .xaml into its component: types from the xmlns
// mappings, attribute values converted to the property's type, property elements, attached
// properties, events wired to the component's methods, x:Name, x:Key, StaticResource, Binding,
// TemplateBinding, resources, templates (kept as XAML until loaded) and storyboards.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }

        public string Name { get; private set; }
    }

    public static class XamlReader
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] presentation =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Documents",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Shapes"
        };
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        /// <summary>What a piece of XAML is read against: its assembly, the component its events go to,
        /// the resource dictionaries around it and the element its names register in.</summary>
        internal class Scope
        {
            public Assembly Assembly;
            public object Component;
            public List<ResourceDictionary> Dictionaries = new List<ResourceDictionary>();
            public FrameworkElement NameRoot;
            public DependencyObject TemplatedParent;
            public FrameworkElement Context;

            public Scope Copy()
            {
                return new Scope { Assembly = Assembly, Component = Component, Dictionaries = new List<ResourceDictionary>(Dictionaries), NameRoot = NameRoot, TemplatedParent = TemplatedParent, Context = Context };
            }
        }

        internal static void LoadComponent(object component, Assembly assembly, string path)
        {
            var name = assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, path, StringComparison.OrdinalIgnoreCase));
            if (name == null)
                throw new IOException("Cannot locate resource '" + path + "'.");
            XElement root;
            using (var stream = assembly.GetManifestResourceStream(name))
                root = XDocument.Load(stream).Root;
            var scope = new Scope { Assembly = assembly, Component = component, NameRoot = component as FrameworkElement };
            Fill(root, component, scope);
        }

        /// <summary>Reads a resource .xaml of an assembly (a ResourceDictionary), or null when it has none.</summary>
        internal static ResourceDictionary LoadDictionary(Assembly assembly, string path)
        {
            var name = assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, path, StringComparison.OrdinalIgnoreCase));
            if (name == null)
                return null;
            XElement root;
            using (var stream = assembly.GetManifestResourceStream(name))
                root = XDocument.Load(stream).Root;
            var dictionary = new ResourceDictionary();
            Fill(root, dictionary, new Scope { Assembly = assembly });
            return dictionary;
        }

        internal static object LoadTemplate(FrameworkTemplate template, DependencyObject templatedParent)
        {
            var scope = template.Scope.Copy();
            scope.TemplatedParent = templatedParent;
            scope.NameRoot = null;
            return Create(template.Xaml, scope);
        }

        static object Create(XElement element, Scope scope)
        {
            var type = ResolveType(element.Name.Namespace, element.Name.LocalName, element);
            if (type == typeof(string) || type.IsPrimitive)
                return ConvertValue(element.Value, type);
            var instance = Activator.CreateInstance(type);
            if (scope.NameRoot == null && instance is FrameworkElement)
                scope.NameRoot = (FrameworkElement)instance;
            Fill(element, instance, scope);
            return instance;
        }

        static void Fill(XElement element, object instance, Scope scope)
        {
            scope = scope.Copy();
            var fe = instance as FrameworkElement;
            if (fe != null)
            {
                if (scope.TemplatedParent != null)
                    fe.templatedParent = scope.TemplatedParent;
                scope.Context = fe;
            }

            var name = (string)element.Attribute(X + "Name") ?? (fe != null ? (string)element.Attribute("Name") : null);
            if (name != null)
            {
                if (fe != null)
                    fe.Name = name;
                if (scope.NameRoot != null)
                    scope.NameRoot.RegisterName(name, instance);
            }

            var template = instance as FrameworkTemplate;
            if (template != null)
            {
                template.Xaml = element.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains("."));
                template.Scope = scope;
            }

            // Resources first, so the element's own attributes and children can use them.
            foreach (var child in element.Elements().Where(e => e.Name.LocalName.EndsWith(".Resources")))
            {
                var dictionary = instance is Application ? ((Application)instance).Resources : fe.Resources;
                scope.Dictionaries.Add(dictionary);
                foreach (var entry in child.Elements())
                    AddResource(dictionary, entry, scope);
            }
            var ownDictionary = instance as ResourceDictionary;
            if (ownDictionary != null)
                scope.Dictionaries.Add(ownDictionary);

            foreach (var attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace == X || (attribute.Name.LocalName == "Name" && attribute.Name.Namespace == XNamespace.None))
                    continue;
                var ns = attribute.Name.Namespace.NamespaceName;
                // Attributes in these two namespace families are dropped whether or not
                // mc:Ignorable lists them, whereas Silverlight skips only the prefixes that
                // mc:Ignorable names.
                if (ns.StartsWith("http://schemas.microsoft.com/expression/") || ns.StartsWith("http://schemas.openxmlformats.org/"))
                    continue;
                SetAttribute(instance, attribute, element, scope);
            }

            if (template != null)
                return;

            foreach (var node in element.Nodes())
            {
                var text = node as XText;
                if (text != null)
                {
                    if (!string.IsNullOrWhiteSpace(text.Value))
                        AddContent(instance, text.Value.Trim(), scope);
                    continue;
                }
                var child = node as XElement;
                if (child == null || child.Name.LocalName.EndsWith(".Resources"))
                    continue;
                if (child.Name.LocalName.Contains("."))
                    SetPropertyElement(instance, child, scope);
                else if (ownDictionary != null)
                    AddResource(ownDictionary, child, scope);
                else
                    AddContent(instance, Create(child, scope), scope);
            }
        }

        static void AddResource(ResourceDictionary dictionary, XElement entry, Scope scope)
        {
            var value = Create(entry, scope);
            object key = (string)entry.Attribute(X + "Key") ?? (string)entry.Attribute(X + "Name");
            var style = value as Style;
            if (key == null && style != null)
                key = style.TargetType;
            dictionary.Add(key, value);
        }

        static void AddContent(object instance, object value, Scope scope)
        {
            var attribute = instance.GetType().GetCustomAttributes(typeof(ContentPropertyAttribute), true).OfType<ContentPropertyAttribute>().FirstOrDefault();
            if (attribute == null)
                throw new XamlParseException(instance.GetType().Name + " has no content property.");
            var property = FindProperty(instance.GetType(), attribute.Name);
            var current = property.GetValue(instance, null);
            if (current is IList && !(value is string && property.PropertyType == typeof(string)))
            {
                if (value is string && current is Documents.InlineCollection)
                    value = new Documents.Run { Text = (string)value };
                ((IList)current).Add(value);
            }
            else
                property.SetValue(instance, ConvertValue(value, property.PropertyType), null);
        }

        static void SetPropertyElement(object instance, XElement element, Scope scope)
        {
            var parts = element.Name.LocalName.Split('.');
            var values = element.Elements().Select(e => Create(e, scope)).ToList();
            var property = FindProperty(instance.GetType(), parts[1]);
            if (property == null)
            {
                var owner = ResolveType(element.Name.Namespace, parts[0], element);
                SetAttached(owner, parts[1], instance, values.Single());
                return;
            }
            var current = property.GetValue(instance, null);
            if (current is IList && (!property.CanWrite || values.Count != 1 || !property.PropertyType.IsInstanceOfType(values[0])))
            {
                foreach (var v in values)
                    ((IList)current).Add(v);
                return;
            }
            if (values.Count == 0)
                property.SetValue(instance, ConvertValue(element.Value, property.PropertyType), null);
            else
                property.SetValue(instance, ConvertValue(values.Single(), property.PropertyType), null);
        }

        static void SetAttribute(object instance, XAttribute attribute, XElement element, Scope scope)
        {
            var localName = attribute.Name.LocalName;
            var value = attribute.Value;
            if (localName.Contains("."))
            {
                var parts = localName.Split('.');
                var ns = attribute.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : attribute.Name.Namespace;
                var owner = ResolveType(ns, parts[0], element);
                var ownProperty = owner.IsInstanceOfType(instance) ? FindProperty(instance.GetType(), parts[1]) : null;
                if (ownProperty == null)
                {
                    SetAttached(owner, parts[1], instance, ProvideValue(value, element, scope, null));
                    return;
                }
                localName = parts[1];
            }
            var type = instance.GetType();
            var evt = type.GetEvent(localName);
            if (evt != null)
            {
                evt.AddEventHandler(instance, CreateHandler(scope.Component, evt.EventHandlerType, value));
                return;
            }
            var property = FindProperty(type, localName);
            var dp = DependencyProperty.Find(type, localName);
            if (property == null && dp == null)
                throw new XamlParseException(type.Name + " has no property '" + localName + "'.");
            if (instance is Setter && localName == "Property" && value.Contains(":"))
            {
                // A prefixed attached property: the owner is resolved here, where its prefix is known.
                var dot = value.LastIndexOf('.');
                ((Setter)instance).Property = ResolveTypeName(value.Substring(0, dot), element).FullName + value.Substring(dot);
                return;
            }
            if (localName == "TargetType" && property != null && property.PropertyType == typeof(Type))
            {
                property.SetValue(instance, ResolveTypeName(value, element), null);
                return;
            }
            var provided = ProvideValue(value, element, scope, property != null ? property.PropertyType : dp.PropertyType);
            var binding = provided as Binding;
            if (binding != null && (property == null || !property.PropertyType.IsAssignableFrom(typeof(Binding))))
            {
                if (dp == null)
                    throw new XamlParseException(type.Name + "." + localName + " cannot be bound.");
                ((DependencyObject)instance).SetBindingExpression(dp, new BindingExpression((DependencyObject)instance, dp, binding));
                return;
            }
            if (property != null && property.CanWrite)
                property.SetValue(instance, ConvertValue(provided, property.PropertyType), null);
            else
                ((DependencyObject)instance).SetValue(dp, ConvertValue(provided, dp.PropertyType));
        }

        /// <summary>Sets a property named by a style's setter (or a template's part) on an element.</summary>
        internal static void SetPropertyByName(DependencyObject target, string name, object value)
        {
            var dot = name.LastIndexOf('.');
            if (dot >= 0)
            {
                var ownerName = name.Substring(0, dot);
                var owner = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(ownerName, false)).FirstOrDefault(t => t != null)
                    ?? ResolveType(XNamespace.Get("http://schemas.microsoft.com/winfx/2006/xaml/presentation"), ownerName, null, false);
                if (owner != null && !owner.IsInstanceOfType(target))
                {
                    SetAttached(owner, name.Substring(dot + 1), target, value);
                    return;
                }
                name = name.Substring(dot + 1);
            }
            var property = FindProperty(target.GetType(), name);
            if (property != null && property.CanWrite)
                property.SetValue(target, ConvertValue(value, property.PropertyType), null);
            else
            {
                var dp = DependencyProperty.Find(target.GetType(), name);
                if (dp == null)
                    throw new XamlParseException(target.GetType().Name + " has no property '" + name + "'.");
                target.SetValue(dp, ConvertValue(value, dp.PropertyType));
            }
        }

        static void SetAttached(Type owner, string name, object instance, object value)
        {
            var setter = owner.GetMethod("Set" + name, BindingFlags.Public | BindingFlags.Static);
            if (setter == null)
                throw new XamlParseException(owner.Name + " has no attached property '" + name + "'.");
            var parameter = setter.GetParameters()[1].ParameterType;
            setter.Invoke(null, new[] { instance, ConvertValue(value, parameter) });
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                    return property;
            }
            return null;
        }

        static Delegate CreateHandler(object component, Type handlerType, string methodName)
        {
            for (var t = component.GetType(); t != null; t = t.BaseType)
            {
                var method = t.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (method != null)
                    return Delegate.CreateDelegate(handlerType, component, method);
            }
            throw new XamlParseException(component.GetType().Name + " has no method '" + methodName + "'.");
        }

        // ---- markup extensions ----

        static object ProvideValue(string text, XElement element, Scope scope, Type targetType)
        {
            if (!text.StartsWith("{") || text.StartsWith("{}"))
                return text.StartsWith("{}") ? text.Substring(2) : text;
            var inner = text.Substring(1, text.Length - 2).Trim();
            var space = inner.IndexOfAny(new[] { ' ', ',' });
            var kind = space < 0 ? inner : inner.Substring(0, space);
            var rest = space < 0 ? "" : inner.Substring(space + 1).Trim();
            // Only x:Null, StaticResource, TemplateBinding and Binding are understood, and any
            // other markup extension throws, while Silverlight also accepts others such as
            // RelativeSource.
            switch (kind)
            {
                case "x:Null":
                    return null;
                case "StaticResource":
                    return FindStaticResource(rest, scope);
                case "TemplateBinding":
                    return new Binding(rest) { FromTemplatedParent = true };
                case "Binding":
                    return ParseBinding(rest, element, scope);
                default:
                    throw new XamlParseException("Unknown markup extension " + kind + ".");
            }
        }

        static Binding ParseBinding(string text, XElement element, Scope scope)
        {
            var binding = new Binding();
            foreach (var part in SplitArguments(text))
            {
                var eq = part.IndexOf('=');
                if (eq < 0)
                {
                    binding.Path = new PropertyPath(part);
                    continue;
                }
                var key = part.Substring(0, eq).Trim();
                var value = part.Substring(eq + 1).Trim();
                // A RelativeSource argument falls through to the default case and throws here,
                // unlike Silverlight bindings, which accept it.
                switch (key)
                {
                    case "Path":
                        binding.Path = new PropertyPath(value);
                        break;
                    case "Mode":
                        binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), value);
                        break;
                    case "ElementName":
                        binding.ElementName = value;
                        break;
                    case "Converter":
                        binding.Converter = (IValueConverter)ProvideValue(value, element, scope, typeof(IValueConverter));
                        break;
                    case "ConverterParameter":
                        binding.ConverterParameter = ProvideValue(value, element, scope, typeof(object));
                        break;
                    case "Source":
                        binding.Source = ProvideValue(value, element, scope, typeof(object));
                        break;
                    case "UpdateSourceTrigger":
                        binding.UpdateSourceTrigger = (UpdateSourceTrigger)Enum.Parse(typeof(UpdateSourceTrigger), value);
                        break;
                    case "FallbackValue":
                        binding.FallbackValue = value;
                        break;
                    case "StringFormat":
                        binding.StringFormat = value;
                        break;
                    default:
                        throw new XamlParseException("Unknown binding property " + key + ".");
                }
            }
            return binding;
        }

        static IEnumerable<string> SplitArguments(string text)
        {
            var depth = 0;
            var start = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '{')
                    depth++;
                else if (text[i] == '}')
                    depth--;
                else if (text[i] == ',' && depth == 0)
                {
                    yield return text.Substring(start, i - start).Trim();
                    start = i + 1;
                }
            }
            if (text.Substring(start).Trim().Length > 0)
                yield return text.Substring(start).Trim();
        }

        static object FindStaticResource(string key, Scope scope)
        {
            for (var i = scope.Dictionaries.Count - 1; i >= 0; i--)
                if (scope.Dictionaries[i].Contains(key))
                    return scope.Dictionaries[i][key];
            var templated = scope.TemplatedParent as FrameworkElement;
            if (templated != null)
            {
                var found = templated.FindResource(key);
                if (found != null)
                    return found;
            }
            if (Application.Current != null && Application.Current.Resources.Contains(key))
                return Application.Current.Resources[key];
            throw new XamlParseException("Cannot find resource named '" + key + "'.");
        }

        // ---- types ----

        static Type ResolveTypeName(string name, XElement element)
        {
            var colon = name.IndexOf(':');
            var ns = colon < 0 ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(name.Substring(0, colon));
            return ResolveType(ns, colon < 0 ? name : name.Substring(colon + 1), element);
        }

        internal static Type ResolveType(XNamespace ns, string name, XElement element, bool required = true)
        {
            if (ns == X && name == "String")
                return typeof(string);
            var uri = ns.NamespaceName;
            var key = uri + "|" + name;
            Type type;
            lock (typeCache)
                if (typeCache.TryGetValue(key, out type))
                    return type;
            IEnumerable<string> namespaces;
            // Only the namespace part of a clr-namespace mapping is used, and every loaded
            // assembly is searched, so any ";assembly=" part is ignored; Silverlight loads the
            // type from the named assembly. Every other URI falls back to a fixed list of
            // namespaces here, where Silverlight maps URIs through XmlnsDefinition attributes.
            if (uri.StartsWith("clr-namespace:"))
                namespaces = new[] { uri.Substring("clr-namespace:".Length).Split(';')[0] };
            else if (uri.StartsWith("http://schemas.telerik.com/"))
                namespaces = new[] { "Telerik.Windows.Controls", "Telerik.Windows.Controls.DragDrop" };
            else
                namespaces = presentation;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            type = namespaces.SelectMany(n => assemblies.Select(a => a.GetType(n + "." + name, false))).FirstOrDefault(t => t != null);
            if (type == null)
            {
                if (required)
                    throw new XamlParseException("Unknown type " + name + " in " + uri + ".");
                return null;
            }
            lock (typeCache)
                typeCache[key] = type;
            return type;
        }

        // ---- values ----

        /// <summary>Converts a XAML text or a bound value to the type of the property it goes to.</summary>
        internal static object ConvertValue(object value, Type type)
        {
            if (type == null || type == typeof(object))
                return value;
            var underlying = Nullable.GetUnderlyingType(type);
            if (value == null)
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            if (underlying != null)
                type = underlying;
            var s = value as string;
            if (s == null)
            {
                if (type == typeof(string))
                    return Convert.ToString(value, CultureInfo.CurrentCulture);
                if (value is IConvertible && (type.IsPrimitive || type == typeof(decimal)))
                    return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                if (value is Color && typeof(Brush).IsAssignableFrom(type))
                    return new SolidColorBrush((Color)value);
                return value;
            }
            var inv = CultureInfo.InvariantCulture;
            if (type.IsEnum)
                return Enum.Parse(type, s, true);
            if (type == typeof(bool))
                return bool.Parse(s);
            if (type == typeof(double))
                return s == "Auto" ? double.NaN : double.Parse(s, inv);
            if (type == typeof(int))
                return int.Parse(s, inv);
            if (type == typeof(float))
                return float.Parse(s, inv);
            var numbers = s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (type == typeof(Thickness))
            {
                var n = numbers.Select(x => double.Parse(x, inv)).ToArray();
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            // Only the first number is read, so all four corners get the same radius; Silverlight
            // also accepts four comma-separated values, one per corner.
            if (type == typeof(CornerRadius))
                return new CornerRadius(double.Parse(numbers[0], inv));
            if (type == typeof(GridLength))
            {
                if (s == "Auto")
                    return GridLength.Auto;
                if (s.EndsWith("*"))
                    return new GridLength(s == "*" ? 1 : double.Parse(s.TrimEnd('*'), inv), GridUnitType.Star);
                return new GridLength(double.Parse(s, inv));
            }
            if (type == typeof(Point))
                return new Point(double.Parse(numbers[0], inv), double.Parse(numbers[1], inv));
            if (type == typeof(Size))
                return new Size(double.Parse(numbers[0], inv), double.Parse(numbers[1], inv));
            if (type == typeof(Rect))
                return new Rect(double.Parse(numbers[0], inv), double.Parse(numbers[1], inv), double.Parse(numbers[2], inv), double.Parse(numbers[3], inv));
            if (type == typeof(Color))
                return ParseColor(s);
            if (typeof(Brush).IsAssignableFrom(type))
                return new SolidColorBrush(ParseColor(s));
            if (type == typeof(FontFamily))
                return new FontFamily(s);
            // Any text other than "Bold" becomes Normal, so weights such as SemiBold or Light are
            // lost; Silverlight converts every named FontWeights value.
            if (type == typeof(FontWeight))
                return s == "Bold" ? FontWeights.Bold : FontWeights.Normal;
            if (type == typeof(FontStyle))
                return s == "Italic" ? FontStyles.Italic : FontStyles.Normal;
            if (type == typeof(TextDecorationCollection))
                return s == "Underline" ? TextDecorations.Underline : null;
            if (type == typeof(TimeSpan))
                return TimeSpan.Parse(s, inv);
            if (type == typeof(Duration))
                return new Duration(TimeSpan.Parse(s, inv));
            if (type == typeof(Uri))
                return new Uri(s, UriKind.RelativeOrAbsolute);
            if (type == typeof(ImageSource))
                return new BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
            if (type == typeof(Cursor))
                return typeof(Cursors).GetField(s).GetValue(null);
            // "*" and "Auto" both become the same NaN width here, whereas Silverlight's
            // DataGridLength keeps Auto, star and the SizeToCells and SizeToHeader sizes as
            // distinct kinds.
            if (type == typeof(DataGridLength))
                return new DataGridLength(s == "*" || s == "Auto" ? double.NaN : double.Parse(s, inv));
            if (type == typeof(PropertyPath))
                return new PropertyPath(s);
            throw new XamlParseException("Cannot convert '" + s + "' to " + type.Name + ".");
        }

        internal static Color ParseColor(string s)
        {
            if (s.StartsWith("#"))
            {
                var hex = s.Substring(1);
                if (hex.Length == 6)
                    hex = "FF" + hex;
                var v = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            // Only the names that the Colors class declares as properties are found here.
            // Silverlight's XAML parser accepts the full set of named colours, which is larger
            // than that class.
            var named = typeof(Colors).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (named == null)
                throw new XamlParseException("Unknown colour '" + s + "'.");
            return (Color)named.GetValue(null, null);
        }
    }

    /// <summary>
    /// Carries only a message; Silverlight's XamlParseException also reports the line number and
    /// position of the error.
    /// </summary>
    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
    }
}
