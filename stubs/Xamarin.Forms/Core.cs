// Stand-in for Xamarin.Forms (not served by the registry here): bindable objects, bindings, elements, main loop, messaging, services, animation.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    /// <summary>
    /// Only two binding modes exist in this stub, while Xamarin.Forms also has Default,
    /// OneWayToSource and OneTime.
    /// </summary>
    public enum BindingMode { TwoWay, OneWay }
    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate bool ValidateValueDelegate(BindableObject bindable, object value);

    public sealed class BindableProperty
    {
        public Type ReturnType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        internal BindingPropertyChangedDelegate changed;

        /// <summary>
        /// Here declaringType and validateValue are ignored, so no value is ever rejected. In
        /// Xamarin.Forms a validateValue that returns false makes SetValue throw ArgumentException.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null)
        {
            if (defaultValue == null && returnType.IsValueType) defaultValue = Activator.CreateInstance(returnType);
            return new BindableProperty { ReturnType = returnType, DefaultValue = defaultValue, DefaultBindingMode = defaultBindingMode, changed = propertyChanged };
        }

        internal static BindableProperty P<T>(string name, object defaultValue = null, BindingMode mode = BindingMode.OneWay, BindingPropertyChangedDelegate changed = null)
            => Create(name, typeof(T), null, defaultValue, mode, null, changed);
    }

    public abstract class BindableObject
    {
        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, Binding> bindings = new Dictionary<BindableProperty, Binding>();
        readonly HashSet<BindableProperty> styled = new HashSet<BindableProperty>();
        object context;
        bool contextset;

        public object BindingContext
        {
            get => context;
            set { contextset = true; SetContext(value); }
        }

        internal void Inherit(object value) { if (!contextset) SetContext(value); }

        void SetContext(object value)
        {
            if (ReferenceEquals(context, value)) return;
            context = value;
            foreach (var b in bindings.Values.ToList()) b.Apply(context);
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged() { }

        public object GetValue(BindableProperty property) => values.TryGetValue(property, out var v) ? v : property.DefaultValue;

        public void SetValue(BindableProperty property, object value)
        {
            styled.Remove(property);
            SetValueCore(property, value);
            if (bindings.TryGetValue(property, out var b)) b.WriteBack(value);
        }

        // A style's value gives way to a value set on the element itself.
        internal void SetStyleValue(BindableProperty property, object value)
        {
            if (values.ContainsKey(property) && !styled.Contains(property)) return;
            styled.Add(property);
            SetValueCore(property, value);
        }

        internal void SetValueCore(BindableProperty property, object value)
        {
            value = XamlLoader.Convert(value, property.ReturnType);
            var old = GetValue(property);
            values[property] = value;
            if (Equals(old, value)) return;
            property.changed?.Invoke(this, old, value);
        }

        public void SetBinding(BindableProperty targetProperty, Binding binding)
        {
            binding.target = this; binding.property = targetProperty;
            bindings[targetProperty] = binding;
            binding.Apply(context);
        }
    }

    public sealed class Binding
    {
        public Binding(string path) { Path = path; }
        public string Path { get; set; }
        internal BindableObject target;
        internal BindableProperty property;
        object last;

        string[] Parts => string.IsNullOrEmpty(Path) ? new string[0] : Path.Split('.');

        internal void Apply(object context)
        {
            last = context;
            object value = context;
            foreach (var part in Parts) value = value?.GetType().GetProperty(part)?.GetValue(value);
            target.SetValueCore(property, value ?? property.DefaultValue);
        }

        internal void WriteBack(object value)
        {
            // This stub's Binding has no Mode of its own, so whether a set value is written back
            // to the source depends only on the target property's default mode. A Xamarin.Forms
            // Binding has its own Mode property, which can override that default.
            if (property.DefaultBindingMode != BindingMode.TwoWay) return;
            object obj = last;
            var parts = Parts;
            for (int i = 0; i < parts.Length - 1 && obj != null; i++) obj = obj.GetType().GetProperty(parts[i])?.GetValue(obj);
            var p = obj?.GetType().GetProperty(parts[parts.Length - 1]);
            if (p != null && p.CanWrite) p.SetValue(obj, XamlLoader.Convert(value, p.PropertyType));
        }
    }

    // The children of an element: adding one makes it a logical child (parent, binding context).
    public class ElementCollection<T> : Collection<T>
    {
        readonly Element owner;
        internal ElementCollection(Element owner) { this.owner = owner; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); owner.AddLogical(item as Element); }
        protected override void RemoveItem(int index) { owner.RemoveLogical(this[index] as Element); base.RemoveItem(index); }
        protected override void ClearItems() { foreach (var i in this) owner.RemoveLogical(i as Element); base.ClearItems(); }
    }

    public class Element : BindableObject
    {
        internal readonly List<Element> logical = new List<Element>();
        internal Dictionary<string, object> names;
        public Element Parent { get; set; }
        public string StyleId { get; set; }

        internal void AddLogical(Element child)
        {
            if (child == null) return;
            logical.Add(child);
            child.Parent = this;
            child.Inherit(BindingContext);
        }

        internal void RemoveLogical(Element child)
        {
            if (child != null && logical.Remove(child) && child.Parent == this) child.Parent = null;
        }

        public IEnumerable<Element> Descendants()
        {
            foreach (var c in logical.ToList())
            {
                yield return c;
                foreach (var d in c.Descendants()) yield return d;
            }
        }

        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
                if (e.names != null) return e.names.TryGetValue(name, out var o) ? o : null;
            return null;
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var c in logical.ToList()) c.Inherit(BindingContext);
        }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.P<bool>("IsVisible", true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.P<bool>("IsEnabled", true);
        public static readonly BindableProperty OpacityProperty = BindableProperty.P<double>("Opacity", 1.0);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.P<Color>("BackgroundColor");
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.P<double>("WidthRequest", -1.0);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.P<double>("HeightRequest", -1.0);
        public static readonly BindableProperty RotationProperty = BindableProperty.P<double>("Rotation");
        public static readonly BindableProperty StyleProperty = BindableProperty.P<Style>("Style", changed: (b, o, n) => ((Style)n)?.ApplyTo(b));

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public IList<string> StyleClass { get; set; } = new List<string>();

        ResourceDictionary resources;
        public ResourceDictionary Resources { get => resources ?? (resources = new ResourceDictionary()); set => resources = value; }
        internal ResourceDictionary ResourcesOrNull => resources;

        public double Width { get; private set; } = -1;
        public double Height { get; private set; } = -1;
        public event EventHandler SizeChanged;

        public INavigation Navigation => new NavigationProxy(this);

        internal void Layout(Size size)
        {
            if (Width == size.Width && Height == size.Height) return;
            Width = size.Width; Height = size.Height;
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool AbortAnimation(string name) => Animation.Abort(this, name);
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.P<Thickness>("Margin");
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.P<LayoutOptions>("HorizontalOptions", LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.P<LayoutOptions>("VerticalOptions", LayoutOptions.Fill);
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public IList<GestureRecognizer> GestureRecognizers { get; }
        public View() { GestureRecognizers = new ElementCollection<GestureRecognizer>(this); }
    }

    public class Command<T> : ICommand
    {
        readonly Action<T> execute;
        public Command(Action<T> execute) { this.execute = execute; }
        /// <summary>
        /// Handlers added to CanExecuteChanged are dropped in this stub, and CanExecute always
        /// gives true. The Xamarin.Forms Command&lt;T&gt; can take a canExecute delegate and raises
        /// this event when ChangeCanExecute is called.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => execute((T)parameter);
    }

    public class Application : Element
    {
        static Application current;
        public static Application Current { get => current; set => current = value; }
        internal readonly List<Page> modals = new List<Page>();
        Page mainpage;
        ResourceDictionary resources;

        public Application() { current = this; }

        public ResourceDictionary Resources { get => resources ?? (resources = new ResourceDictionary()); set => resources = value; }

        public Page MainPage
        {
            get => mainpage;
            set
            {
                if (mainpage != null) RemoveLogical(mainpage);
                mainpage = value;
                AddLogical(value);
                Forms.Changed();
            }
        }

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }
        public void SendStart() => OnStart();
        public void SendSleep() => OnSleep();
        public void SendResume() => OnResume();
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        /// <summary>
        /// RuntimePlatform is fixed at Android in this stub, whatever the host is. Xamarin.Forms
        /// reports the platform the app is actually running on.
        /// </summary>
        public static string RuntimePlatform => Android;
        public static void BeginInvokeOnMainThread(Action action) => Forms.loop.Post(_ => action(), null);
        public static void StartTimer(TimeSpan interval, Func<bool> callback) => Forms.loop.AddTimer(interval, callback);
    }

    // The platform's part: one main loop on the thread that runs it, screen size, page changes.
    public static class Forms
    {
        internal static MainLoop loop;
        static Size screen = new Size(411, 823);
        static Page shown;
        static bool pending;

        public static event Action<Page> PageAppearing;

        public static Size ScreenSize { get => screen; set { screen = value; Changed(); } }

        public static void Init()
        {
            loop = new MainLoop();
            SynchronizationContext.SetSynchronizationContext(loop);
            MessagingCenter.Clear();
            DependencyService.Clear();
            Animation.running.Clear();
            Application.Current = null;
            shown = null;
            pending = false;
            PageAppearing = null;
        }

        public static bool Run(Func<bool> until = null, TimeSpan? timeout = null)
        {
            SynchronizationContext.SetSynchronizationContext(loop);
            var end = timeout.HasValue ? DateTime.UtcNow + timeout.Value : DateTime.MaxValue;
            while (true)
            {
                if (until != null && until()) return true;
                if (!loop.RunOne())
                {
                    if (DateTime.UtcNow >= end) return false;
                    loop.Wait(end);
                }
            }
        }

        // A page change shows on the main loop after the call that made it returns.
        internal static void Changed()
        {
            if (pending) return;
            pending = true;
            loop.Post(_ => { pending = false; Show(); }, null);
        }

        static void Show()
        {
            var app = Application.Current;
            var page = Visible(app.modals.Count > 0 ? app.modals[app.modals.Count - 1] : app.MainPage);
            page.Layout(screen);
            if (page == shown) return;
            var old = shown;
            shown = page;
            old?.SendDisappearing();
            page.SendAppearing();
            PageAppearing?.Invoke(page);
        }

        internal static Page Visible(Page page)
        {
            if (page is NavigationPage np) return Visible(np.CurrentPage);
            if (page is Shell shell) return shell.CurrentPage;
            return page;
        }
    }

    class MainLoop : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
        readonly List<(DateTime due, TimeSpan interval, Func<bool> callback)> timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        readonly AutoResetEvent signal = new AutoResetEvent(false);

        public override void Post(SendOrPostCallback d, object state) { lock (queue) queue.Enqueue((d, state)); signal.Set(); }

        internal void AddTimer(TimeSpan interval, Func<bool> callback) { lock (queue) timers.Add((DateTime.UtcNow + interval, interval, callback)); signal.Set(); }

        internal bool RunOne()
        {
            SendOrPostCallback work = null; object state = null;
            lock (queue)
            {
                if (queue.Count > 0) (work, state) = queue.Dequeue();
                else
                {
                    var now = DateTime.UtcNow;
                    int i = timers.FindIndex(t => t.due <= now);
                    if (i >= 0)
                    {
                        var t = timers[i];
                        timers.RemoveAt(i);
                        work = _ => { if (t.callback()) AddTimer(t.interval, t.callback); };
                    }
                }
            }
            if (work == null) return false;
            work(state);
            return true;
        }

        internal void Wait(DateTime end)
        {
            DateTime next = end;
            lock (queue) foreach (var t in timers) if (t.due < next) next = t.due;
            var ms = (next - DateTime.UtcNow).TotalMilliseconds;
            signal.WaitOne((int)Math.Max(1, Math.Min(ms, 50)));
        }
    }

    public static class MessagingCenter
    {
        class Sub { public string message; public Type sender, args; public Action<object, object> callback; }
        static readonly List<Sub> subs = new List<Sub>();

        internal static void Clear() { lock (subs) subs.Clear(); }

        static void Add(string message, Type sender, Type args, Action<object, object> callback)
        {
            lock (subs) subs.Add(new Sub { message = message, sender = sender, args = args, callback = callback });
        }

        static void Deliver(object sender, string message, Type sendertype, Type args, object arg)
        {
            List<Sub> found;
            lock (subs) found = subs.Where(s => s.message == message && s.sender == sendertype && s.args == args).ToList();
            foreach (var s in found) s.callback(sender, arg);
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class => Deliver(sender, message, typeof(TSender), null, null);
        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class => Deliver(sender, message, typeof(TSender), typeof(TArgs), args);

        /// <summary>
        /// Here the subscriber argument is ignored, and there is no Unsubscribe, so a callback
        /// stays registered until Clear runs. Xamarin.Forms records the subscriber and lets it
        /// unsubscribe by message and sender type.
        /// </summary>
        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback) where TSender : class
            => Add(message, typeof(TSender), null, (s, a) => callback((TSender)s));

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback) where TSender : class
            => Add(message, typeof(TSender), typeof(TArgs), (s, a) => callback((TSender)s, (TArgs)a));
    }

    public static class DependencyService
    {
        static readonly Dictionary<Type, Type> types = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        internal static void Clear() { lock (types) { types.Clear(); instances.Clear(); } }

        /// <summary>
        /// Only implementations passed to Register can be found by Get here. Xamarin.Forms also
        /// finds implementations declared with the Dependency assembly attribute.
        /// </summary>
        public static void Register<T, TImpl>() where T : class where TImpl : class, T { lock (types) { types[typeof(T)] = typeof(TImpl); instances.Remove(typeof(T)); } }

        public static T Get<T>() where T : class
        {
            lock (types)
            {
                if (!types.TryGetValue(typeof(T), out var impl)) return null;
                if (!instances.TryGetValue(typeof(T), out var o)) instances[typeof(T)] = o = Activator.CreateInstance(impl);
                return (T)o;
            }
        }
    }

    /// <summary>
    /// This Easing has no members in the stub. Xamarin.Forms provides curves such as Easing.Linear
    /// and Easing.CubicIn.
    /// </summary>
    public class Easing { }

    public class Animation
    {
        internal static readonly Dictionary<(object, string), Animation> running = new Dictionary<(object, string), Animation>();
        readonly Action<double> callback;
        readonly double start, end;
        Action<double, bool> finished;
        double value;

        public Animation(Action<double> callback, double start, double end)
        {
            this.callback = callback; this.start = start; this.end = end;
        }

        public void Commit(object owner, string name, uint rate = 16, uint length = 250, Easing easing = null, Action<double, bool> finished = null, Func<bool> repeat = null)
        {
            Abort(owner, name);
            this.finished = finished;
            running[(owner, name)] = this;
            var began = DateTime.UtcNow;
            Device.StartTimer(TimeSpan.FromMilliseconds(rate), () =>
            {
                if (!running.TryGetValue((owner, name), out var a) || a != this) return false;
                // Any easing passed to Commit is ignored, so the value always moves linearly from
                // start to end over length milliseconds. For example, with start 0, end 10 and
                // length 250, it is 4 after 100 ms. Xamarin.Forms shapes this progress with the
                // given easing curve.
                double t = length == 0 ? 1 : Math.Min(1, (DateTime.UtcNow - began).TotalMilliseconds / length);
                value = start + (end - start) * t;
                callback(value);
                if (t < 1) return true;
                finished?.Invoke(value, false);
                if (repeat != null && repeat() && running.TryGetValue((owner, name), out a) && a == this) { began = DateTime.UtcNow; return true; }
                running.Remove((owner, name));
                return false;
            });
        }

        internal static bool Abort(object owner, string name)
        {
            if (!running.TryGetValue((owner, name), out var a)) return false;
            running.Remove((owner, name));
            a.finished?.Invoke(a.value, true);
            return true;
        }
    }

}
