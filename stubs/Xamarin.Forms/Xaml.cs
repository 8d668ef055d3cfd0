// Stand-in for Xamarin.Forms (not served by the registry here): the run-time XAML loader (reflection) and the XAML attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xamarin.Forms.StyleSheets;

namespace Xamarin.Forms
{
    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
    }
}

namespace Xamarin.Forms.Xaml
{
    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
    }

    public enum XamlCompilationOptions { Compile }

    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { }
    }

    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath) { }
    }

    public static class Extensions
    {
        static readonly Dictionary<Assembly, Dictionary<string, string>> found = new Dictionary<Assembly, Dictionary<string, string>>();

        // Reads the embedded .xaml whose x:Class is callingType and builds its objects into view.
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            // Xamarin.Forms finds the resource through the assembly's XamlResourceId attributes.
            // This stub instead parses every embedded .xaml once per assembly and indexes it by
            // x:Class. The lock guards the shared cache, and a later file with the same x:Class
            // replaces an earlier one.
            var asm = callingType.Assembly;
            Dictionary<string, string> xamls;
            lock (found)
                if (!found.TryGetValue(asm, out xamls))
                {
                    found[asm] = xamls = new Dictionary<string, string>();
                    foreach (var name in asm.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                        using (var reader = new StreamReader(asm.GetManifestResourceStream(name)))
                        {
                            var text = reader.ReadToEnd();
                            var cls = (string)XDocument.Parse(text).Root.Attribute(XamlLoader.X + "Class");
                            if (cls != null) xamls[cls] = text;
                        }
                }
            if (!xamls.TryGetValue(callingType.FullName, out var xaml)) throw new XamlParseException($"No embedded XAML with x:Class=\"{callingType.FullName}\".");
            XamlLoader.Load(view, XDocument.Parse(xaml).Root);
            return view;
        }
    }

    class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        readonly object root;
        readonly Dictionary<string, object> names = new Dictionary<string, object>();

        XamlLoader(object root) { this.root = root; }

        internal static void Load(object view, XElement el)
        {
            var loader = new XamlLoader(view);
            if (view is Element e) e.names = loader.names;
            loader.Fill(view, el, new List<object>());
        }

        object Create(XElement el, List<object> ancestors)
        {
            var type = ResolveType(el.Name);
            bool hasChildren = el.Elements().Any();
            if (!hasChildren && (type.IsValueType || type == typeof(StyleSheet)))
                return Convert(el.Value.Trim(), type);
            if (type == typeof(DataTemplate) || type == typeof(ControlTemplate))
            {
                var content = el.Elements().First();
                var scope = ancestors.ToList();
                Func<object> make = () =>
                {
                    var loader = new XamlLoader(root);
                    var o = loader.Create(content, scope);
                    if (o is Element e) e.names = loader.names;
                    return o;
                };
                return type == typeof(DataTemplate) ? new DataTemplate(make) : new ControlTemplate(make);
            }
            var target = (string)el.Attribute("TargetType");
            object obj = type == typeof(Style) ? new Style(target.StartsWith("{") ? (Type)Extension(target, el, ancestors) : ResolveTypeName(target, el)) : Activator.CreateInstance(type);
            Fill(obj, el, ancestors);
            return obj;
        }

        void Fill(object obj, XElement el, List<object> ancestors)
        {
            ancestors = ancestors.Concat(new[] { obj }).ToList();
            var name = (string)el.Attribute(X + "Name");
            if (name != null)
            {
                names[name] = obj;
                if (obj is Element e) e.StyleId = name;
            }
            foreach (var a in el.Attributes())
            {
                if (a.IsNamespaceDeclaration || a.Name.Namespace == X || (obj is Style && a.Name.LocalName == "TargetType")) continue;
                SetAttribute(obj, a, el, ancestors);
            }
            if (obj is Setter setter) setter.Value = Convert(setter.Value, setter.Property.ReturnType);

            foreach (var node in el.Nodes())
            {
                if (!(node is XElement child)) continue;
                if (child.Name.LocalName.Contains("."))
                {
                    var prop = child.Name.LocalName.Substring(child.Name.LocalName.LastIndexOf('.') + 1);
                    var values = child.Elements().Select(c => (value: Create(c, ancestors), key: (string)c.Attribute(X + "Key"))).ToList();
                    var p = Prop(obj.GetType(), prop) ?? throw new XamlParseException($"No property {prop} on {obj.GetType().Name}.");
                    if (values.Count == 1 && p.CanWrite && p.PropertyType.IsInstanceOfType(values[0].value)) p.SetValue(obj, values[0].value);
                    else foreach (var v in values) AddTo(p.GetValue(obj), v.value, v.key);
                }
                else SetContent(obj, Create(child, ancestors), (string)child.Attribute(X + "Key"));
            }
        }

        void SetContent(object obj, object value, string key)
        {
            var cp = (ContentPropertyAttribute)obj.GetType().GetCustomAttributes(typeof(ContentPropertyAttribute), true).FirstOrDefault();
            if (cp == null) { AddTo(obj, value, key); return; }
            var p = Prop(obj.GetType(), cp.Name);
            if (p.CanWrite && p.PropertyType.IsInstanceOfType(value)) p.SetValue(obj, value);
            else AddTo(p.GetValue(obj), value, key);
        }

        static void AddTo(object collection, object value, string key)
        {
            if (collection is ResourceDictionary rd)
            {
                if (key != null) rd.Add(key, value);
                else if (value is Style s) rd.Add(s);
                else if (value is StyleSheet ss) rd.Add(ss);
                else throw new XamlParseException($"Resources need an x:Key ({value?.GetType().Name}).");
            }
            else if (collection is IList list) list.Add(value);
            else throw new XamlParseException($"Cannot add {value?.GetType().Name} to {collection?.GetType().Name}.");
        }

        void SetAttribute(object obj, XAttribute a, XElement el, List<object> ancestors)
        {
            string name = a.Name.LocalName, text = a.Value;
            var type = obj.GetType();
            if (obj is Setter setter && name == "Property")
            {
                var style = ancestors.OfType<Style>().Last();
                setter.Property = ResolveProperty(text, style.TargetType, el);
                return;
            }
            object value = text;
            if (text.StartsWith("{"))
            {
                value = Extension(text, el, ancestors);
                if (value is Binding b)
                {
                    var bp = FindProperty(type, name) ?? throw new XamlParseException($"No bindable property {name} on {type.Name}.");
                    ((BindableObject)obj).SetBinding(bp, b);
                    return;
                }
            }

            if (name.Contains("."))
            {
                var prefix = a.Name.Namespace == XNamespace.None ? el.GetDefaultNamespace() : a.Name.Namespace;
                var bp = ResolveProperty(name, null, el, prefix);
                ((BindableObject)obj).SetValue(bp, Convert(value, bp.ReturnType));
                return;
            }
            var ev = type.GetEvent(name);
            if (ev != null)
            {
                var method = root.GetType().GetMethod((string)value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw new XamlParseException($"No method {value} on {root.GetType().Name} for the event {name}.");
                ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, root, method));
                return;
            }
            var prop = FindProperty(type, name);
            if (prop != null) { ((BindableObject)obj).SetValue(prop, Convert(value, prop.ReturnType)); return; }
            var p = Prop(type, name);
            if (p != null && p.CanWrite) p.SetValue(obj, Convert(value, p.PropertyType));
            else throw new XamlParseException($"No property {name} on {type.Name}.");
        }

        static BindableProperty FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
                if (t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)?.GetValue(null) is BindableProperty bp) return bp;
            return null;
        }

        static PropertyInfo Prop(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
                if (t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) is PropertyInfo p) return p;
            return null;
        }

        // "TextColor" on the target type, or "Grid.Row" / "ios:Page.UseSafeArea" on the named type.
        BindableProperty ResolveProperty(string text, Type target, XElement el, XNamespace ns = null)
        {
            int dot = text.LastIndexOf('.');
            if (dot > 0) target = ns != null ? ResolveType(ns + text.Substring(0, dot)) : ResolveTypeName(text.Substring(0, dot), el);
            return FindProperty(target, text.Substring(dot + 1)) ?? throw new XamlParseException($"No bindable property {text} on {target.Name}.");
        }

        object Extension(string text, XElement el, List<object> ancestors)
        {
            var inner = text.Trim().TrimStart('{').TrimEnd('}').Trim();
            int sp = inner.IndexOfAny(new[] { ' ', ',' });
            var kind = sp < 0 ? inner : inner.Substring(0, sp);
            var args = sp < 0 ? new string[0] : inner.Substring(sp + 1).Split(',').Select(s => s.Trim()).Where(s => s != "").ToArray();
            string Arg(string key)
            {
                var named = args.FirstOrDefault(s => s.StartsWith(key + "="));
                if (named != null) return named.Substring(key.Length + 1).Trim();
                return args.Length > 0 && !args[0].Contains("=") ? args[0] : null;
            }
            // This stub understands only these four markup extensions. Any other, such as
            // DynamicResource, x:Static or OnPlatform, throws XamlParseException, whereas
            // Xamarin.Forms supports them.
            switch (kind)
            {
                case "StaticResource":
                    return FindResource(Arg("Key"), ancestors);
                case "Binding":
                    // Only the path is kept; Mode, Converter, StringFormat and Source inside the
                    // braces are dropped, unlike Xamarin.Forms. For {Binding Name, Mode=TwoWay},
                    // Arg finds no Path= and takes the first positional part, Name.
                    return new Binding(Arg("Path"));
                case "x:Type":
                    return ResolveTypeName(Arg("TypeName"), el);
                case "DataTemplate":
                    return new DataTemplate(ResolveTypeName(Arg("TypeName"), el));
                default:
                    throw new XamlParseException($"Unknown markup extension {kind}.");
            }
        }

        static object FindResource(string key, List<object> ancestors)
        {
            for (int i = ancestors.Count - 1; i >= 0; i--)
            {
                var rd = ancestors[i] as ResourceDictionary ?? (ancestors[i] as VisualElement)?.ResourcesOrNull;
                if (rd != null && rd.TryGetValue(key, out var v)) return v;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var app)) return app;
            throw new XamlParseException($"StaticResource not found for key {key}");
        }

        Type ResolveTypeName(string name, XElement el)
        {
            int colon = name.IndexOf(':');
            var ns = colon < 0 ? el.GetDefaultNamespace() : el.GetNamespaceOfPrefix(name.Substring(0, colon));
            return ResolveType(ns + name.Substring(colon + 1));
        }

        Type ResolveType(XName name)
        {
            var ns = name.NamespaceName;
            Type type = null;
            if (ns == FormsNs)
                type = typeof(Element).Assembly.GetType("Xamarin.Forms." + name.LocalName) ?? typeof(Element).Assembly.GetType("Xamarin.Forms.StyleSheets." + name.LocalName);
            else if (ns.StartsWith("clr-namespace:"))
            {
                var parts = ns.Substring(14).Split(';');
                var asmname = parts.Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("assembly="))?.Substring(9);
                var asm = asmname == null ? root.GetType().Assembly : Assembly.Load(new AssemblyName(asmname));
                type = asm.GetType(parts[0].Trim() + "." + name.LocalName);
            }
            return type ?? throw new XamlParseException($"Type {name.LocalName} not found in xmlns {ns}");
        }

        // Converts a value (a XAML string, or a value of another type) to the type of a property.
        internal static object Convert(object value, Type type)
        {
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            if (type == typeof(string)) return value.ToString();
            var implicitop = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (implicitop != null) return implicitop.Invoke(null, new[] { value });
            if (value is string s) return FromString(s.Trim(), type);
            return value;
        }

        static double D(string s) => double.Parse(s, CultureInfo.InvariantCulture);

        static object FromString(string s, Type type)
        {
            var inv = CultureInfo.InvariantCulture;
            if (type.IsEnum) return Enum.Parse(type, s, true);
            if (type == typeof(Color))
            {
                if (s.StartsWith("#")) return Color.FromHex(s);
                var f = typeof(Color).GetField(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                return f?.GetValue(null) ?? throw new XamlParseException($"Unknown color {s}");
            }
            if (type == typeof(Thickness))
            {
                var n = s.Split(',').Select(D).ToArray();
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(LayoutOptions) || type == typeof(Keyboard))
                return type.GetField(s, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) ?? type.GetProperty(s, BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
                    ?? throw new XamlParseException($"Unknown {type.Name} {s}");
            if (type == typeof(GridLength))
                return s == "*" ? GridLength.Star : new GridLength(D(s));
            if (type == typeof(FlexBasis))
                return new FlexBasis((float)(D(s.TrimEnd('%')) / 100), true);
            if (type == typeof(RowDefinitionCollection))
            {
                var rows = new RowDefinitionCollection();
                rows.AddRange(s.Split(',').Select(p => new RowDefinition { Height = (GridLength)FromString(p.Trim(), typeof(GridLength)) }));
                return rows;
            }
            if (type == typeof(ColumnDefinitionCollection))
            {
                var cols = new ColumnDefinitionCollection();
                cols.AddRange(s.Split(',').Select(p => new ColumnDefinition { Width = (GridLength)FromString(p.Trim(), typeof(GridLength)) }));
                return cols;
            }
            if (type == typeof(IList<string>)) return s.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (type == typeof(StyleSheet)) return StyleSheet.FromString(s);
            if (typeof(IConvertible).IsAssignableFrom(type)) return System.Convert.ChangeType(s, type, inv);
            var fromdouble = type.GetMethod("op_Implicit", new[] { typeof(double) });
            if (fromdouble != null) return fromdouble.Invoke(null, new object[] { D(s) });
            throw new XamlParseException($"Cannot convert \"{s}\" to {type.Name}");
        }
    }
}
