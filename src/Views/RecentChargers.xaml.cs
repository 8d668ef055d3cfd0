/*
 * Loads the user's recent charging stations into a list and adapts the page layout to the screen
 * height. Each time the page appears, logged-out users are sent back to the root page. Otherwise
 * RefreshPage checks the Internet connection and shows the activity indicator while the stations
 * API runs. It then binds the results, returns to the root page on a 403 status, or shows the
 * error label. ScreenSizeChanged, hooked up in the constructor, resizes the logo, margins and
 * title font whenever the page size changes.
 */
using System;
using Xamarin.Forms;

namespace Sysanix.Views
{
    public partial class RecentChargers : ContentPage
    {
        public RecentChargers()
        {
            InitializeComponent();

            // Layout is set in the size handler because Width and Height are not yet final while
            // the constructor runs.
            this.SizeChanged += ScreenSizeChanged;

            Console.WriteLine("Recent Chargers: " + Shell.Current.CurrentState.Location?.ToString());               

            MessagingCenter.Subscribe<AppShell>(this, "recentchargers", sender =>
            {
            
            });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The login check runs before RefreshPage, so no API call is made for a logged-out
            // user.
            if (!App._loggedin)
            {
                await Navigation.PopToRootAsync();
                return;
            }

            // Refresh page

            RefreshPage();        
        }

        private async void RefreshPage()
        {
            // Check Internet
            if (!App.Current.CheckInternet())
            {
                ai.IsVisible = false;
                ai.IsRunning = false;
                await DisplayAlert("Sysanix", "You are not connected to the Internet.", "OK");
                return;
            }

            // API call to get recent chargers

            ai.IsVisible = true;
            ai.IsRunning = true;
            stationerror.IsVisible = false;

            // The old list is cleared first, so earlier results are not left on screen beside the
            // error label if this call fails.
            stations.ItemsSource = null;

            Models.RecentStationsAPI recentapi = new Models.RecentStationsAPI();
            await recentapi.GetStations();

            ai.IsVisible = false;
            ai.IsRunning = false;

            // A status of 200 binds the stations, 403 returns to the root page, and any other
            // status shows the error label.
            if (recentapi.status == 200)
            {
                stations.ItemsSource = recentapi.stations;           
            }
            else if (recentapi.status == 403)
            {
                await Navigation.PopToRootAsync();
            }       
            else
            {
                stationerror.IsVisible = true;
            }        
        }  

        private async void OnBackButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopToRootAsync();
        }             

        /* Layout */

        private void ScreenSizeChanged(object sender, EventArgs e)
        {
            logoframe.WidthRequest = this.Width;

            if (Device.RuntimePlatform == Device.iOS)
            {
                // Padding on container to accommodate navigation bar
                Thickness flexmargin = flexcontainer.Margin;
                // Pages taller than ScreenSizes.iNotch get the notch top margin, and shorter ones
                // get the standard iPhone margin.
                if (this.Height > ScreenSizes.iNotch)
                {
                    flexmargin.Top = AppConstants.FlexMarginNotch;
                }
                else
                {
                    flexmargin.Top = AppConstants.FlexMarginiPhone;
                }
                flexcontainer.Margin = flexmargin;
            }

            // Thresholds are checked from smallest to largest, so the first match wins. For
            // example, a height between iPhoneSE and iPhoneSE2 gets a 30 point title and 20 point
            // margins. Pages taller than iPhonePlus keep the sizes set in the XAML.
            if (this.Height <= ScreenSizes.iPhoneSE)  // 640 x 1136
            {
                logoimage.WidthRequest = 195;
                logoimage.HeightRequest = 50;

                Thickness returnmargin = returnbutton.Margin;
                returnmargin.Top = 20;
                returnmargin.Bottom = 15;
                returnbutton.Margin = returnmargin;
                pagetitle.FontSize = 24;

                // Only the smallest size swaps the EntryPadding resource for its SE variant.
                this.Resources["EntryPadding"] = this.Resources["EntryPaddingSE"];
            }
            else if (this.Height <= ScreenSizes.iPhoneSE2)  // 750 x 1334
            {
                logoimage.WidthRequest = 195;
                logoimage.HeightRequest = 50;

                Thickness returnmargin = returnbutton.Margin;
                returnmargin.Top = 20;
                returnmargin.Bottom = 20;
                returnbutton.Margin = returnmargin;
                pagetitle.FontSize = 30;
            }
            else if (this.Height <= ScreenSizes.iPhonePlus)  // 1080 x 1920
            {
                // Logo size is left as it is here; only the bottom margin and the title font
                // change.
                Thickness returnmargin = returnbutton.Margin;
                returnmargin.Bottom = 20;
                returnbutton.Margin = returnmargin;
                pagetitle.FontSize = 30;
            }
        }
    }
}
