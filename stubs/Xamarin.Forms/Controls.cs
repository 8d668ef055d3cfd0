// Stand-in for Xamarin.Forms (not served by the registry here): value types, layouts, controls, templates, resources and styles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Reflection;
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
        readonly bool set;
        public Color(double r, double g, double b, double a = 1) { R = r; G = g; B = b; A = a; set = true; }
        public bool IsDefault => !set;
        public static Color Default => default(Color);
        static Color FromRgba(uint r, uint g, uint b, uint a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

        public static Color FromHex(string hex)
        {
            hex = hex.TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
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
        public static implicit operator Thickness(double uniform) => new Thickness(uniform);
    }

    public struct Size
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public Size(double width, double height) { Width = width; Height = height; }
    }

    public struct Rectangle
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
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

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength
    {
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public GridLength(double value, GridUnitType type = GridUnitType.Absolute) { Value = value; GridUnitType = type; }
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static GridLength Star => new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double value) => new GridLength(value);
    }

    public struct FlexBasis
    {
        public float Length { get; }
        public bool IsRelative { get; }
        public FlexBasis(float length, bool isRelative = false) { Length = length; IsRelative = isRelative; }
        public static FlexBasis Auto => default(FlexBasis);
        public static implicit operator FlexBasis(float length) => new FlexBasis(length);
    }

    public class Keyboard
    {
        readonly string name;
        Keyboard(string name) { this.name = name; }
        public override string ToString() => name;
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Plain { get; } = new Keyboard("Plain");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static implicit operator ImageSource(string source) => source == null ? null : FromFile(source);
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public override string ToString() => File;
    }

    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    [Flags] public enum TextDecorations { None = 0, Underline = 1, Strikethrough = 2 }
    public enum TextAlignment { Start, Center, End }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum ClearButtonVisibility { Never, WhileEditing }
    public enum SelectionMode { None, Single, Multiple }
    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }
    public enum FlexJustify { Start = 1, Center = 2, End = 3, SpaceBetween = 4, SpaceAround = 5, SpaceEvenly = 6 }
    public enum FlexAlignItems { Stretch, Center, Start, End }

    public class ContentPropertyAttribute : Attribute
    {
        public string Name { get; }
        public ContentPropertyAttribute(string name) { Name = name; }
    }

    public class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.P<Layout, Thickness>("Padding");
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    }

    [ContentProperty("Children")]
    public class Layout<T> : Layout where T : View
    {
        public IList<T> Children { get; }
        public Layout() { Children = MakeChildren(); }
        internal virtual IList<T> MakeChildren() => new ElementCollection<T>(this);
    }

    public class StackLayout : Layout<View>
    {
        public StackOrientation Orientation { get; set; }
        public double Spacing { get; set; } = 6;
    }

    public class RowDefinition { public GridLength Height { get; set; } = GridLength.Star; }
    public class ColumnDefinition { public GridLength Width { get; set; } = GridLength.Star; }
    public class RowDefinitionCollection : List<RowDefinition> { }
    public class ColumnDefinitionCollection : List<ColumnDefinition> { }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid));
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid));
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
        public static void SetRow(BindableObject b, int value) => b.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject b, int value) => b.SetValue(ColumnProperty, value);
        public static void SetRowSpan(BindableObject b, int value) => b.SetValue(RowSpanProperty, value);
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
        public static readonly BindableProperty BasisProperty = BindableProperty.CreateAttached("Basis", typeof(FlexBasis), typeof(FlexLayout));
        public static readonly BindableProperty GrowProperty = BindableProperty.CreateAttached("Grow", typeof(float), typeof(FlexLayout));
        public static readonly BindableProperty ShrinkProperty = BindableProperty.CreateAttached("Shrink", typeof(float), typeof(FlexLayout), 1f);
        public static void SetBasis(BindableObject b, FlexBasis value) => b.SetValue(BasisProperty, value);
        public FlexDirection Direction { get; set; }
        public FlexJustify JustifyContent { get; set; } = FlexJustify.Start;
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

    [ContentProperty("Content")]
    public class ContentPresenter : Layout
    {
        View content;
        public View Content { get => content; set { RemoveLogical(content); content = value; AddLogical(value); } }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty HasShadowProperty = BindableProperty.P<Frame, bool>("HasShadow", true);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.P<Frame, float>("CornerRadius", -1f);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.P<Frame, Color>("BorderColor", Color.Default);
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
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

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) { Parameter = parameter; }
        public object Parameter { get; }
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.P<TapGestureRecognizer, ICommand>("Command");
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.P<TapGestureRecognizer, object>("CommandParameter");
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get; set; } = 1;
        public event EventHandler Tapped;

        public void SendTapped(View sender)
        {
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
        }
    }

    // Text properties shared by the text controls (Label, Span, Entry, Editor, Button, Picker).
    static class TextProps
    {
        internal static BindableProperty Text<T>() => BindableProperty.P<T, string>("Text");
        internal static BindableProperty TextColor<T>() => BindableProperty.P<T, Color>("TextColor", Color.Default);
        internal static BindableProperty FontSize<T>() => BindableProperty.P<T, double>("FontSize", 14.0);
        internal static BindableProperty FontFamily<T>() => BindableProperty.P<T, string>("FontFamily");
        internal static BindableProperty FontAttributes<T>() => BindableProperty.P<T, FontAttributes>("FontAttributes");
    }

    [ContentProperty("Text")]
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = TextProps.Text<Label>();
        public static readonly BindableProperty TextColorProperty = TextProps.TextColor<Label>();
        public static readonly BindableProperty FontSizeProperty = TextProps.FontSize<Label>();
        public static readonly BindableProperty FontFamilyProperty = TextProps.FontFamily<Label>();
        public static readonly BindableProperty FontAttributesProperty = TextProps.FontAttributes<Label>();
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.P<Label, TextAlignment>("HorizontalTextAlignment");
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.P<Label, TextAlignment>("VerticalTextAlignment");
        public static readonly BindableProperty TextDecorationsProperty = BindableProperty.P<Label, TextDecorations>("TextDecorations");
        public static readonly BindableProperty LineHeightProperty = BindableProperty.P<Label, double>("LineHeight", -1.0);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
        public double LineHeight { get => (double)GetValue(LineHeightProperty); set => SetValue(LineHeightProperty, value); }
        public static readonly BindableProperty PaddingProperty = BindableProperty.P<Label, Thickness>("Padding");
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        FormattedString formatted;
        public FormattedString FormattedText { get => formatted; set { RemoveLogical(formatted); formatted = value; AddLogical(value); } }
    }

    [ContentProperty("Spans")]
    public class FormattedString : Element
    {
        public IList<Span> Spans { get; }
        public FormattedString() { Spans = new ElementCollection<Span>(this); }
        public override string ToString() => string.Concat(Spans.Select(s => s.Text));
    }

    [ContentProperty("Text")]
    public class Span : Element
    {
        public static readonly BindableProperty TextProperty = TextProps.Text<Span>();
        public static readonly BindableProperty TextColorProperty = TextProps.TextColor<Span>();
        public static readonly BindableProperty FontSizeProperty = TextProps.FontSize<Span>();
        public static readonly BindableProperty FontFamilyProperty = TextProps.FontFamily<Span>();
        public static readonly BindableProperty FontAttributesProperty = TextProps.FontAttributes<Span>();
        public static readonly BindableProperty TextDecorationsProperty = BindableProperty.P<Span, TextDecorations>("TextDecorations");
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
        public IList<GestureRecognizer> GestureRecognizers { get; }
        public Span() { GestureRecognizers = new ElementCollection<GestureRecognizer>(this); }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.P<InputView, string>("Text", null, BindingMode.TwoWay,
            (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
        public static readonly BindableProperty TextColorProperty = TextProps.TextColor<InputView>();
        public static readonly BindableProperty FontSizeProperty = TextProps.FontSize<InputView>();
        public static readonly BindableProperty FontFamilyProperty = TextProps.FontFamily<InputView>();
        public static readonly BindableProperty FontAttributesProperty = TextProps.FontAttributes<InputView>();
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.P<InputView, string>("Placeholder");
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Keyboard Keyboard { get; set; } = Keyboard.Default;
        public bool IsSpellCheckEnabled { get; set; } = true;
        public bool IsTextPredictionEnabled { get; set; } = true;
        public event EventHandler<TextChangedEventArgs> TextChanged;
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.P<Entry, TextAlignment>("HorizontalTextAlignment");
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public bool IsPassword { get; set; }
        public ClearButtonVisibility ClearButtonVisibility { get; set; }
    }

    public class Editor : InputView { }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = TextProps.Text<Button>();
        public static readonly BindableProperty TextColorProperty = TextProps.TextColor<Button>();
        public static readonly BindableProperty FontSizeProperty = TextProps.FontSize<Button>();
        public static readonly BindableProperty FontFamilyProperty = TextProps.FontFamily<Button>();
        public static readonly BindableProperty FontAttributesProperty = TextProps.FontAttributes<Button>();
        public static readonly BindableProperty BorderColorProperty = BindableProperty.P<Button, Color>("BorderColor", Color.Default);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.P<Button, double>("BorderWidth", -1.0);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.P<Button, int>("CornerRadius", -1);
        public static readonly BindableProperty PaddingProperty = BindableProperty.P<Button, Thickness>("Padding");
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public event EventHandler Clicked;

        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            Command?.Execute(CommandParameter);
        }
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.P<Image, ImageSource>("Source");
        public static readonly BindableProperty AspectProperty = BindableProperty.P<Image, Aspect>("Aspect");
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
    }

    public class ImageButton : Image
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.P<ImageButton, int>("CornerRadius");
        public static readonly BindableProperty PaddingProperty = BindableProperty.P<ImageButton, Thickness>("Padding");
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public event EventHandler Clicked;

        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            Command?.Execute(CommandParameter);
        }
    }

    public class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public class CheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.P<CheckBox, bool>("IsChecked", false, BindingMode.TwoWay,
            (b, o, n) => ((CheckBox)b).CheckedChanged?.Invoke(b, new CheckedChangedEventArgs((bool)n)));
        public static readonly BindableProperty ColorProperty = BindableProperty.P<CheckBox, Color>("Color", Color.Default);
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
    }

    public class Picker : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.P<Picker, IList>("ItemsSource", null, BindingMode.OneWay, (b, o, n) => ((Picker)b).Reset());
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.P<Picker, int>("SelectedIndex", -1, BindingMode.TwoWay,
            (b, o, n) => ((Picker)b).SelectedIndexChanged?.Invoke(b, EventArgs.Empty));
        public static readonly BindableProperty TextColorProperty = TextProps.TextColor<Picker>();
        public static readonly BindableProperty FontSizeProperty = TextProps.FontSize<Picker>();
        public static readonly BindableProperty FontFamilyProperty = TextProps.FontFamily<Picker>();
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public string Title { get; set; }
        public Color TitleColor { get; set; }
        public IList<string> Items { get; } = new List<string>();
        public event EventHandler SelectedIndexChanged;

        IList Source => ItemsSource ?? (IList)Items;
        public object SelectedItem
        {
            get => SelectedIndex >= 0 && SelectedIndex < Source.Count ? Source[SelectedIndex] : null;
            set => SelectedIndex = value == null ? -1 : Source.IndexOf(value);
        }

        void Reset() => SelectedIndex = -1;
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.P<ActivityIndicator, bool>("IsRunning");
        public static readonly BindableProperty ColorProperty = BindableProperty.P<ActivityIndicator, Color>("Color", Color.Default);
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.P<BoxView, Color>("Color", Color.Default);
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public CornerRadius CornerRadius { get; set; }
    }

    public struct CornerRadius
    {
        public double TopLeft { get; }
        public CornerRadius(double uniform) { TopLeft = uniform; }
        public static implicit operator CornerRadius(double uniform) => new CornerRadius(uniform);
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(double oldValue, double newValue) { OldValue = oldValue; NewValue = newValue; }
        public double OldValue { get; }
        public double NewValue { get; }
    }

    public class Slider : View
    {
        double value;
        public double Minimum { get; set; }
        public double Maximum { get; set; } = 1;
        public double Value
        {
            get => value;
            set
            {
                var old = this.value;
                this.value = Math.Max(Minimum, Math.Min(Maximum, value));
                if (old != this.value) ValueChanged?.Invoke(this, new ValueChangedEventArgs(old, this.value));
            }
        }
        public event EventHandler<ValueChangedEventArgs> ValueChanged;
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IReadOnlyList<object> previousSelection, IReadOnlyList<object> currentSelection) { PreviousSelection = previousSelection; CurrentSelection = currentSelection; }
        public IReadOnlyList<object> PreviousSelection { get; }
        public IReadOnlyList<object> CurrentSelection { get; }
    }

    // Realizes one item view per item as logical children, each with the item as its BindingContext.
    public class CollectionView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.P<CollectionView, IEnumerable>("ItemsSource", null, BindingMode.OneWay, (b, o, n) => ((CollectionView)b).Realize(o as INotifyCollectionChanged));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.P<CollectionView, object>("SelectedItem", null, BindingMode.TwoWay,
            (b, o, n) => ((CollectionView)b).SelectionChanged?.Invoke(b, new SelectionChangedEventArgs(o == null ? new object[0] : new[] { o }, n == null ? new object[0] : new[] { n })));
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        DataTemplate template;
        object header, footer;
        public DataTemplate ItemTemplate { get => template; set { template = value; Realize(null); } }
        public object Header { get => header; set { RemoveLogical(header as Element); header = value; AddLogical(value as Element); } }
        public object Footer { get => footer; set { RemoveLogical(footer as Element); footer = value; AddLogical(value as Element); } }
        public SelectionMode SelectionMode { get; set; }
        public bool IsGrouped { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        readonly List<Element> items = new List<Element>();
        public IReadOnlyList<Element> ItemViews => items;

        void Realize(INotifyCollectionChanged old)
        {
            if (old != null) old.CollectionChanged -= OnCollectionChanged;
            if (ItemsSource is INotifyCollectionChanged ncc) { ncc.CollectionChanged -= OnCollectionChanged; ncc.CollectionChanged += OnCollectionChanged; }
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

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Realize(null);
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
        public ControlTemplate(Type type) : base(type) { }
        public ControlTemplate(Func<object> loadTemplate) : base(loadTemplate) { }
    }

    [ContentProperty("Value")]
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

    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();
        public IList<StyleSheet> StyleSheets { get; } = new List<StyleSheet>();

        public void Add(string key, object value) => values.Add(key, value);
        public void Add(Style implicitStyle) => values[implicitStyle.TargetType.FullName] = implicitStyle;
        public void Add(StyleSheet styleSheet) => StyleSheets.Add(styleSheet);
        public bool ContainsKey(string key) => TryGetValue(key, out _);
        public IEnumerable<string> Keys => values.Keys;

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

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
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
