// Stand-in for Xamarin.Forms (not served by the registry here): pages, navigation (stacks, modals, Shell tabs) and alerts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class Page : VisualElement
    {
        public const string AlertSignalName = "Xamarin.SendAlert";
        public const string PromptSignalName = "Xamarin.SendPrompt";
        public static readonly BindableProperty TitleProperty = BindableProperty.P<string>("Title");
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        public void SendAppearing() => OnAppearing();
        public void SendDisappearing() => OnDisappearing();

        public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var args = new AlertArguments(title, message, accept, cancel);
            MessagingCenter.Send(this, AlertSignalName, args);
            return args.Result;
        }

        public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel",
            string placeholder = null, int maxLength = -1, Keyboard keyboard = default)
        {
            // The accept and cancel texts, placeholder, maxLength and keyboard are dropped in this
            // stub, so a MessagingCenter subscriber sees only the title and message. In
            // Xamarin.Forms all of them travel in the PromptArguments.
            var args = new PromptArguments(title, message);
            MessagingCenter.Send(this, PromptSignalName, args);
            return args.Result;
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        View content;
        ControlTemplate template;
        public View Content { get => content; set { content = value; Presenter.Present(this, content, template); } }
        public ControlTemplate ControlTemplate { get => template; set { template = value; Presenter.Present(this, content, template); } }
    }

    public interface INavigation
    {
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushModalAsync(Page page);
        Task<Page> PopModalAsync();
    }

    // A stack of pages: a NavigationPage's, or a Shell tab's above its root page.
    interface IPageStack { List<Page> Stack { get; } }

    // An element's Navigation: the stack of the NavigationPage or Shell tab that holds it; modals are the application's.
    class NavigationProxy : INavigation
    {
        readonly Element owner;
        public NavigationProxy(Element owner) { this.owner = owner; }

        Element Host()
        {
            for (var e = owner; e != null; e = e.Parent)
            {
                if (e is IPageStack) return e;
                if (e is Shell shell) return shell.CurrentItem.CurrentItem;
            }
            throw new InvalidOperationException("PushAsync is not supported globally, please use a NavigationPage.");
        }

        List<Page> Stack => ((IPageStack)Host()).Stack;
        static List<Page> Modals => Application.Current.modals;

        public Task PopToRootAsync() => PopToRootAsync(true);

        /// <summary>
        /// The animated flag is ignored in this stub. Xamarin.Forms animates the transition when it
        /// is true.
        /// </summary>
        public Task PushAsync(Page page, bool animated) => PushAsync(page);

        public Task PushAsync(Page page)
        {
            var host = Host();
            ((IPageStack)host).Stack.Add(page);
            host.AddLogical(page);
            Forms.Changed();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            var host = Host();
            var stack = ((IPageStack)host).Stack;
            Page page = null;
            if (stack.Count > (host is NavigationPage ? 1 : 0))
            {
                page = stack[stack.Count - 1];
                stack.RemoveAt(stack.Count - 1);
                host.RemoveLogical(page);
                Forms.Changed();
            }
            return Task.FromResult(page);
        }

        public Task PopToRootAsync(bool animated)
        {
            var host = Host();
            var stack = ((IPageStack)host).Stack;
            while (stack.Count > (host is NavigationPage ? 1 : 0))
            {
                host.RemoveLogical(stack[stack.Count - 1]);
                stack.RemoveAt(stack.Count - 1);
            }
            Forms.Changed();
            return Task.CompletedTask;
        }

        public Task PushModalAsync(Page page)
        {
            Modals.Add(page);
            Application.Current.AddLogical(page);
            Forms.Changed();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync()
        {
            Page page = null;
            if (Modals.Count > 0)
            {
                page = Modals[Modals.Count - 1];
                Modals.RemoveAt(Modals.Count - 1);
                Application.Current.RemoveLogical(page);
                Forms.Changed();
            }
            return Task.FromResult(page);
        }
    }

    public class NavigationPage : Page, IPageStack
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.P<bool>("HasNavigationBar", true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.P<bool>("HasBackButton", true);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.P<Color>("BarBackgroundColor");
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.P<Color>("BarTextColor");
        public static void SetHasBackButton(BindableObject page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }

        readonly List<Page> stack = new List<Page>();
        List<Page> IPageStack.Stack => stack;
        public NavigationPage(Page root) { stack.Add(root); AddLogical(root); }
        public Page CurrentPage => stack[stack.Count - 1];
    }

    public sealed class QueryPropertyAttribute : Attribute
    {
        /// <summary>
        /// This stub discards both arguments, so nothing records which query parameter maps to
        /// which property. In Xamarin.Forms the attribute keeps Name and QueryId, and Shell
        /// navigation sets the property from the query string.
        /// </summary>
        public QueryPropertyAttribute(string name, string queryId) { }
    }

    public class ShellNavigationState
    {
        public ShellNavigationState(string location) { Location = new Uri(location, UriKind.Relative); }
        public Uri Location { get; }
    }

    public class BaseShellItem : Element
    {
        internal string RouteOrName => StyleId ?? GetType().Name;
    }

    public class ShellContent : BaseShellItem
    {
        public DataTemplate ContentTemplate { get; set; }
        Page page;

        // The page is made from the template the first time it is shown, then kept.
        internal Page Page()
        {
            if (page == null)
            {
                page = (Page)ContentTemplate.CreateContent();
                AddLogical(page);
            }
            return page;
        }
    }

    [ContentProperty("Items")]
    public class ShellSection : BaseShellItem, IPageStack
    {
        public IList<ShellContent> Items { get; }
        ShellContent current;
        public ShellContent CurrentItem { get => current ?? Items.FirstOrDefault(); set { current = value; Forms.Changed(); } }
        readonly List<Page> stack = new List<Page>();
        List<Page> IPageStack.Stack => stack;
        internal IReadOnlyList<Page> Pushed => stack;
        public ShellSection() { Items = new ElementCollection<ShellContent>(this); }
        internal Page Top => stack.Count > 0 ? stack[stack.Count - 1] : CurrentItem?.Page();
    }

    public class Tab : ShellSection { }

    [ContentProperty("Items")]
    public class ShellItem : BaseShellItem
    {
        public IList<ShellSection> Items { get; }
        ShellSection current;
        public ShellSection CurrentItem { get => current ?? Items.FirstOrDefault(); set { current = value; Forms.Changed(); } }
        public ShellItem() { Items = new ElementCollection<ShellSection>(this); }
    }

    public class TabBar : ShellItem { }

    [ContentProperty("Items")]
    public class Shell : Page
    {
        public static readonly BindableProperty TabBarIsVisibleProperty = BindableProperty.P<bool>("TabBarIsVisible", true);
        public static new readonly BindableProperty BackgroundColorProperty = BindableProperty.P<Color>("BackgroundColor");
        public static readonly BindableProperty ForegroundColorProperty = BindableProperty.P<Color>("ForegroundColor");
        public static readonly BindableProperty TitleColorProperty = BindableProperty.P<Color>("TitleColor");
        public static readonly BindableProperty DisabledColorProperty = BindableProperty.P<Color>("DisabledColor");
        public static readonly BindableProperty UnselectedColorProperty = BindableProperty.P<Color>("UnselectedColor");
        public static readonly BindableProperty TabBarBackgroundColorProperty = BindableProperty.P<Color>("TabBarBackgroundColor");
        public static readonly BindableProperty TabBarForegroundColorProperty = BindableProperty.P<Color>("TabBarForegroundColor");
        public static readonly BindableProperty TabBarTitleColorProperty = BindableProperty.P<Color>("TabBarTitleColor");
        public static readonly BindableProperty TabBarUnselectedColorProperty = BindableProperty.P<Color>("TabBarUnselectedColor");
        public static void SetTabBarIsVisible(BindableObject obj, bool value) => obj.SetValue(TabBarIsVisibleProperty, value);

        public static Shell Current => Application.Current?.MainPage as Shell;
        public IList<ShellItem> Items { get; }
        /// <summary>
        /// In this stub this is always the first ShellItem and cannot be set, so a Shell with
        /// several items never leaves the first one. In Xamarin.Forms CurrentItem is settable and
        /// follows the selection.
        /// </summary>
        public ShellItem CurrentItem => Items.FirstOrDefault();
        public Shell() { Items = new ElementCollection<ShellItem>(this); }

        public Page CurrentPage => CurrentItem?.CurrentItem?.Top;

        public ShellNavigationState CurrentState
        {
            get
            {
                var section = CurrentItem?.CurrentItem;
                // Each route piece here is the StyleId (set from x:Name) or else the type name of
                // the item or page. With unnamed items this gives, for example,
                // //TabBar/Tab/MainPage, followed by the type names of any pushed pages.
                // Xamarin.Forms builds the location from Route values instead.
                var parts = new[] { CurrentItem?.RouteOrName, section?.RouteOrName, section?.CurrentItem?.Page().GetType().Name }
                    .Concat(section?.Pushed.Select(p => p.GetType().Name) ?? Enumerable.Empty<string>());
                return new ShellNavigationState("//" + string.Join("/", parts.Where(p => p != null)));
            }
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public class AlertArguments
    {
        readonly TaskCompletionSource<bool> result = new TaskCompletionSource<bool>();
        public AlertArguments(string title, string message, string accept, string cancel) { Title = title; Message = message; Accept = accept; Cancel = cancel; }
        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public Task<bool> Result => result.Task;
        public void SetResult(bool result) => this.result.TrySetResult(result);
    }

    public class PromptArguments
    {
        readonly TaskCompletionSource<string> result = new TaskCompletionSource<string>();
        public PromptArguments(string title, string message) { Title = title; Message = message; }
        public string Title { get; }
        public string Message { get; }
        public Task<string> Result => result.Task;
        public void SetResult(string text) => result.TrySetResult(text);
    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.P<bool>("UseSafeArea");
    }
}
