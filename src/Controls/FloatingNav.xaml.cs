/*
 * A floating navigation bar that marks the current tab from its NavType value and sends taps to
 * pages through the app shell. Setting NavType swaps that tab's plain icon for its selected one,
 * and UseSmallNav resizes the layout in place.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sysanix.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FloatingNav : ContentView
    {
        /// <summary>
        /// The default "all" matches no tab name, so no tab shows as selected until another value
        /// is set. The callback runs only when the value changes.
        /// </summary>
        public static readonly BindableProperty NavTypeProperty =
          BindableProperty.Create("NavType", typeof(string), typeof(FloatingNav), "all",
                                  BindingMode.TwoWay, null, OnPropertyChanged);

        public string NavType
        {
            get { return (string)GetValue(NavTypeProperty); }
            set { SetValue(NavTypeProperty, value); }
        }
        public FloatingNav()
        {
            InitializeComponent();


        }

        /// <summary>
        /// Each known value hides the tab's plain element and shows its selected twin, with "scan"
        /// driving the charge pair. Other values change nothing, and a tab that was selected
        /// earlier is not restored here.
        /// </summary>
        static void OnPropertyChanged(BindableObject bindable, object oldVal, object newVal)
        {
            FloatingNav control = bindable as FloatingNav;
            if (control.NavType == "history")
            {
                control.history.IsVisible = false;
                control.historyselect.IsVisible = true;
            }
            else if (control.NavType == "scan")
            {
                control.charge.IsVisible = false;
                control.chargeselect.IsVisible = true;
            }
            else if (control.NavType == "profile")
            {
                control.profile.IsVisible = false;
                control.profileselect.IsVisible = true;
            }
        }
        
        void ShowHistoryPage(System.Object sender, System.EventArgs e)
        {
            AppShell.Current.goToHistory();
        }

        void ShowScanPage(System.Object sender, System.EventArgs e)
        {
            AppShell.Current.goToAppHome();
        }
        void ShowProfilePage(System.Object sender, System.EventArgs e)
        {
            AppShell.Current.goToProfile();
        }
        public void UseSmallNav()
        {
            this.navgrid.WidthRequest = 310;
            this.navgrid.HeightRequest = 126;
            this.navbarframe.WidthRequest = 310;
            // Thickness is a struct, so the padding is copied, edited and assigned back for the
            // change to apply.
            Thickness padding = this.navbarbuttons.Padding;
            padding.Left = 10;
            padding.Right = 10;
            this.navbarbuttons.Padding = padding;
            this.charge.WidthRequest = 100;
            this.charge.HeightRequest = 100;
            this.chargeselect.WidthRequest = 100;
            this.chargeselect.HeightRequest = 100;
            // The two rows, 52 plus 74, add up to the 126 height requested above.
            Grid grid = new Grid
            {
                RowDefinitions =
                    {
                        new RowDefinition {Height = 52},
                        new RowDefinition {Height = 74},
                    }
            };
            this.navgrid.RowDefinitions = grid.RowDefinitions;

        }
    }
}
