// Stand-in for Xamarin.Forms (not served by the registry here): value types, layouts, controls, templates, resources and styles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms.StyleSheets;

namespace Xamarin.Forms
{
    public struct Color
    {
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        public Color(double r, double g, double b, double a = 1) { R = r; G = g; B = b; A = a; }
        /// <summary>
        /// Is all zeros, transparent black, in this stub; in Xamarin.Forms, Color.Default has every
        /// part at -1 and stands for the platform's own colour.
        /// </summary>
        public static Color Default => default(Color);
        static Color FromRgba(uint r, uint g, uint b, uint a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

        public static Color FromHex(string hex)
        {
            hex = hex.TrimStart('#');
            // A four-digit #ARGB value is not expanded here, unlike Xamarin.Forms, which reads it
            // as alpha followed by RGB.
            if (hex.Length == 3) hex = string.Concat(hex.Select(c => new string(c, 2)));
            uint v = uint.Parse(hex, NumberStyles.HexNumber);
            return FromRgba(v >> 16 & 255, v >> 8 & 255, v & 255, hex.Length == 8 ? v >> 24 : 255);
        }

        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color White = new Color(1, 1, 1);
        public static readonly Color Blue = new Color(0, 0, 1);
    }

    public struct Thickness
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    public struct Size
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public Size(double width, double height) { Width = width; Height = height; }
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct LayoutOptions
    {
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public enum GridUnitType { Absolute, Star }

    public struct GridLength
    {
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public GridLength(double value, GridUnitType type = GridUnitType.Absolute) { Value = value; GridUnitType = type; }
        public static GridLength Star => new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double value) => new GridLength(value);
    }

    public struct FlexBasis
    {
        public float Length { get; }
        public bool IsRelative { get; }
        public FlexBasis(float length, bool isRelative) { Length = length; IsRelative = isRelative; }
    }

    public class Keyboard
    {
        Keyboard() { }
        public static Keyboard Default { get; } = new Keyboard();
        public static Keyboard Plain { get; } = new Keyboard();
        public static Keyboard Email { get; } = new Keyboard();
        public static Keyboard Numeric { get; } = new Keyboard();
        public static Keyboard Telephone { get; } = new Keyboard();
    }

    public abstract class ImageSource : Element
    {
        /// <summary>
        /// Every string becomes a FileImageSource in this stub, even a web address; Xamarin.Forms
        /// makes a UriImageSource from an absolute URI that is not a file URI.
        /// </summary>
        public static implicit operator ImageSource(string source) => source == null ? null : new FileImageSource { File = source };
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }
    }

    public enum FontAttributes { None, Bold }
    public enum TextDecorations { None, Underline }
    public enum TextAlignment { Start, Center }
    public enum Aspect { AspectFit }
    public enum ScrollBarVisibility { Default, Never }
    public enum ClearButtonVisibility { Never, WhileEditing }
    public enum SelectionMode { None, Single }
    public enum FlexDirection { Column, Row }
    public enum FlexJustify { Start, Center, SpaceBetween }
    public enum FlexAlignItems { Stretch, Center }

    public class ContentPropertyAttribute : Attribute
    {
        public string Name { get; }
        public ContentPropertyAttribute(string name) { Name = name; }
    }

    public class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.P<Thickness>("Padding");
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    }

    [ContentProperty("Children")]
    public class Layout<T> : Layout where T : View
    {
        public IList<T> Children { get; }
        public Layout() { Children = MakeChildren(); }
        internal virtual IList<T> MakeChildren() => new ElementCollection<T>(this);
    }

    public class StackLayout : Layout<View> { }

    public class RowDefinition { public GridLength Height { get; set; } = GridLength.Star; }
    public class ColumnDefinition { public GridLength Width { get; set; } = GridLength.Star; }
    public class RowDefinitionCollection : List<RowDefinition> { }
    public class ColumnDefinitionCollection : List<ColumnDefinition> { }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.P<int>("Row");
        public static readonly BindableProperty ColumnProperty = BindableProperty.P<int>("Column");
        public static readonly BindableProperty RowSpanProperty = BindableProperty.P<int>("RowSpan", 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.P<int>("ColumnSpan", 1);
        public static void SetRow(BindableObject b, int value) => b.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject b, int value) => b.SetValue(ColumnProperty, value);
        public static void SetColumnSpan(BindableObject b, int value) => b.SetValue(ColumnSpanProperty, value);
        public new GridChildren Children => (GridChildren)base.Children;
        internal override IList<View> MakeChildren() => new GridChildren(this);
        public RowDefinitionCollection RowDefinitions { get; set; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new ColumnDefinitionCollection();
        public double RowSpacing { get; set; } = 6;
        public double ColumnSpacing { get; set; } = 6;
    }

    public class GridChildren : ElementCollection<View>
    {
        internal GridChildren(Element owner) : base(owner) { }
        public void Add(View view, int left, int top) { Grid.SetColumn(view, left); Grid.SetRow(view, top); Add(view); }
    }

    public class FlexLayout : Layout<View>
    {
        /// <summary>
        /// Defaults to a zero absolute length here; in Xamarin.Forms the default basis is
        /// FlexBasis.Auto.
        /// </summary>
        public static readonly BindableProperty BasisProperty = BindableProperty.P<FlexBasis>("Basis");
        public static readonly BindableProperty GrowProperty = BindableProperty.P<float>("Grow");
        public static readonly BindableProperty ShrinkProperty = BindableProperty.P<float>("Shrink", 1f);
        public static void SetBasis(BindableObject b, FlexBasis value) => b.SetValue(BasisProperty, value);
        public FlexDirection Direction { get; set; }
        public FlexJustify JustifyContent { get; set; }
        public FlexAlignItems AlignItems { get; set; }
    }

    // Content and, when a control template is set, the template's root with the content in its ContentPresenter.
    static class Presenter
    {
        internal static void Present(Element owner, View content, ControlTemplate template)
        {
            foreach (var c in owner.logical.Where(c => c is View).ToList()) owner.RemoveLogical(c);
            if (template == null) { owner.AddLogical(content); return; }
            var root = (Element)template.CreateContent();
            owner.AddLogical(root);
            foreach (var p in root.Descendants().OfType<ContentPresenter>().ToList()) p.Content = content;
        }
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        View content;
        ControlTemplate template;
        public View Content { get => content; set { content = value; Presenter.Present(this, content, template); } }
        public ControlTemplate ControlTemplate { get => template; set { template = value; Presenter.Present(this, content, template); } }
    }

    public class ContentPresenter : Layout
    {
        View content;
        public View Content { get => content; set { RemoveLogical(content); content = value; AddLogical(value); } }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty HasShadowProperty = BindableProperty.P<bool>("HasShadow", true);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.P<float>("CornerRadius", -1f);
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Frame() { Padding = new Thickness(20); }
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        View content;
        public View Content { get => content; set { RemoveLogical(content); content = value; AddLogical(value); } }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
    }

    public class GestureRecognizer : Element { }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.P<ICommand>("Command");
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get; set; }
        public int NumberOfTapsRequired { get; set; } = 1;
        public event EventHandler Tapped;

        /// <summary>
        /// Runs the command without asking CanExecute; Xamarin.Forms runs it only when CanExecute
        /// allows.
        /// </summary>
        public void SendTapped(View sender)
        {
            Tapped?.Invoke(sender, EventArgs.Empty);
            Command?.Execute(CommandParameter);
        }
    }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.P<string>("Text");
        public static readonly BindableProperty TextColorProperty = BindableProperty.P<Color>("TextColor");
        public static readonly BindableProperty FontSizeProperty = BindableProperty.P<double>("FontSize", 14.0);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.P<string>("FontFamily");
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.P<FontAttributes>("FontAttributes");
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.P<TextAlignment>("HorizontalTextAlignment");
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.P<TextAlignment>("VerticalTextAlignment");
        public static readonly BindableProperty TextDecorationsProperty = BindableProperty.P<TextDecorations>("TextDecorations");
        public static readonly BindableProperty LineHeightProperty = BindableProperty.P<double>("LineHeight", -1.0);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
        public double LineHeight { get => (double)GetValue(LineHeightProperty); set => SetValue(LineHeightProperty, value); }
        public static readonly BindableProperty PaddingProperty = BindableProperty.P<Thickness>("Padding");
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        FormattedString formatted;
        public FormattedString FormattedText { get => formatted; set { RemoveLogical(formatted); formatted = value; AddLogical(value); } }
    }

    [ContentProperty("Spans")]
    public class FormattedString : Element
    {
        public IList<Span> Spans { get; }
        public FormattedString() { Spans = new ElementCollection<Span>(this); }
    }

    public class Span : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.P<string>("Text");
        public static readonly BindableProperty TextColorProperty = BindableProperty.P<Color>("TextColor");
        public static readonly BindableProperty TextDecorationsProperty = BindableProperty.P<TextDecorations>("TextDecorations");
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
        public IList<GestureRecognizer> GestureRecognizers { get; }
        public Span() { GestureRecognizers = new ElementCollection<GestureRecognizer>(this); }
    }

    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.P<string>("Text", null, BindingMode.TwoWay);
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.P<string>("Placeholder");
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Keyboard Keyboard { get; set; } = Keyboard.Default;
        public bool IsSpellCheckEnabled { get; set; } = true;
        public bool IsTextPredictionEnabled { get; set; } = true;
    }

    public class Entry : InputView
    {
        public bool IsPassword { get; set; }
        public ClearButtonVisibility ClearButtonVisibility { get; set; }
    }

    public class Editor : InputView { }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.P<string>("Text");
        public static readonly BindableProperty TextColorProperty = BindableProperty.P<Color>("TextColor");
        public static readonly BindableProperty FontSizeProperty = BindableProperty.P<double>("FontSize", 14.0);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.P<string>("FontFamily");
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.P<FontAttributes>("FontAttributes");
        public static readonly BindableProperty BorderColorProperty = BindableProperty.P<Color>("BorderColor");
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.P<double>("BorderWidth", -1.0);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.P<int>("CornerRadius", -1);
        public static readonly BindableProperty PaddingProperty = BindableProperty.P<Thickness>("Padding");
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public event EventHandler Clicked;
        public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.P<ImageSource>("Source");
        public static readonly BindableProperty AspectProperty = BindableProperty.P<Aspect>("Aspect");
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
    }

    public class ImageButton : Image
    {
        public event EventHandler Clicked;
        public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public class CheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.P<bool>("IsChecked", changed:
            (b, o, n) => ((CheckBox)b).CheckedChanged?.Invoke(b, new CheckedChangedEventArgs((bool)n)));
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
    }

    public class Picker : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.P<IList>("ItemsSource", null, BindingMode.OneWay, (b, o, n) => ((Picker)b).Reset());
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.P<int>("SelectedIndex", -1);
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public string Title { get; set; }

        public object SelectedItem
        {
            get => SelectedIndex >= 0 && SelectedIndex < ItemsSource.Count ? ItemsSource[SelectedIndex] : null;
            set => SelectedIndex = value == null ? -1 : ItemsSource.IndexOf(value);
        }

        void Reset() => SelectedIndex = -1;
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.P<bool>("IsRunning");
        public static readonly BindableProperty ColorProperty = BindableProperty.P<Color>("Color");
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class BoxView : View
    {
        public CornerRadius CornerRadius { get; set; }
    }

    /// <summary>
    /// Keeps only TopLeft; the Xamarin.Forms CornerRadius also has TopRight, BottomLeft and
    /// BottomRight, which the one-value constructor sets alike.
    /// </summary>
    public struct CornerRadius
    {
        public double TopLeft { get; }
        public CornerRadius(double uniform) { TopLeft = uniform; }
        public static implicit operator CornerRadius(double uniform) => new CornerRadius(uniform);
    }

    /// <summary>
    /// Carries no values here; in Xamarin.Forms these arguments give OldValue and NewValue.
    /// </summary>
    public class ValueChangedEventArgs : EventArgs
    {
    }

    public class Slider : View
    {
        double value;
        public double Minimum { get; set; }
        /// <summary>
        /// Changing Minimum or Maximum leaves Value as it is here; Xamarin.Forms clamps Value into
        /// the new range.
        /// </summary>
        public double Maximum { get; set; } = 1;
        public double Value
        {
            get => value;
            set
            {
                var old = this.value;
                this.value = Math.Max(Minimum, Math.Min(Maximum, value));
                if (old != this.value) ValueChanged?.Invoke(this, new ValueChangedEventArgs());
            }
        }
        public event EventHandler<ValueChangedEventArgs> ValueChanged;
    }

    /// <summary>
    /// Only the current selection is given; Xamarin.Forms also passes PreviousSelection.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IReadOnlyList<object> currentSelection) { CurrentSelection = currentSelection; }
        public IReadOnlyList<object> CurrentSelection { get; }
    }

    // Realizes one item view per item as logical children, each with the item as its BindingContext.
    public class CollectionView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.P<IEnumerable>("ItemsSource", changed: (b, o, n) => ((CollectionView)b).Realize());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.P<object>("SelectedItem", changed:
            (b, o, n) => ((CollectionView)b).SelectionChanged?.Invoke(b, new SelectionChangedEventArgs(n == null ? new object[0] : new[] { n })));
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        DataTemplate template;
        object header, footer;
        public DataTemplate ItemTemplate { get => template; set { template = value; Realize(); } }
        public object Header { get => header; set { RemoveLogical(header as Element); header = value; AddLogical(value as Element); } }
        public object Footer { get => footer; set { RemoveLogical(footer as Element); footer = value; AddLogical(value as Element); } }
        public SelectionMode SelectionMode { get; set; }
        public bool IsGrouped { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        readonly List<Element> items = new List<Element>();
        public IReadOnlyList<Element> ItemViews => items;

        /// <summary>
        /// Builds a view for every item at once, and again on each ItemsSource or ItemTemplate
        /// change, but ignores later changes inside the collection. Xamarin.Forms creates item
        /// views as they come into sight and follows INotifyCollectionChanged.
        /// </summary>
        void Realize()
        {
            foreach (var e in items) RemoveLogical(e);
            items.Clear();
            if (ItemsSource == null || template == null) return;
            foreach (var item in ItemsSource)
            {
                var view = (Element)template.CreateContent();
                view.BindingContext = item;
                items.Add(view);
                AddLogical(view);
            }
        }
    }

    public class DataTemplate
    {
        readonly Func<object> make;
        public DataTemplate(Type type) { make = () => Activator.CreateInstance(type); }
        public DataTemplate(Func<object> loadTemplate) { make = loadTemplate; }
        public object CreateContent() => make();
    }

    public class ControlTemplate : DataTemplate
    {
        public ControlTemplate(Func<object> loadTemplate) : base(loadTemplate) { }
    }

    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public Style BasedOn { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal void ApplyTo(BindableObject target)
        {
            BasedOn?.ApplyTo(target);
            foreach (var s in Setters) target.SetStyleValue(s.Property, s.Value);
        }
    }

    public class ResourceDictionary
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();
        public IList<StyleSheet> StyleSheets { get; } = new List<StyleSheet>();

        public void Add(string key, object value) => values.Add(key, value);
        public void Add(Style implicitStyle) => values[implicitStyle.TargetType.FullName] = implicitStyle;
        public void Add(StyleSheet styleSheet) => StyleSheets.Add(styleSheet);

        public bool TryGetValue(string key, out object value)
        {
            if (values.TryGetValue(key, out value)) return true;
            foreach (var d in MergedDictionaries.Reverse()) if (d.TryGetValue(key, out value)) return true;
            return false;
        }

        public object this[string key]
        {
            get => TryGetValue(key, out var v) ? v : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            set => values[key] = value;
        }
    }
}

namespace Xamarin.Forms.StyleSheets
{
    // The style sheet's text is kept; no CSS engine applies it.
    public sealed class StyleSheet
    {
        public string Text { get; private set; }
        public static StyleSheet FromString(string stylesheet) => new StyleSheet { Text = stylesheet };
    }
}
