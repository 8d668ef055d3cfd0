/*
 * Drives the scan screen, where a user supplies a station code by camera scan or typed entry and
 * is then sent on to the scan-complete page. Each time the page appears while logged in,
 * RefreshPage checks app-wide flags on App to decide whether to redirect to charging, stay idle or
 * reset a pending scan, then shows either the action buttons or the add-card button and warns when
 * offline. Both code entry paths store the code and set the scan-complete flag on App.Current
 * before pushing ScanComplete. A size-change handler resizes the layout by comparing page height
 * against ScreenSizes thresholds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sysanix.Models;
using Stripe.Reporting;
using Sysanix.Controls;

namespace Sysanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanPage : ContentPage
    {
        public SysanixStationAPI request;
        

        public ScanPage()
        {
            InitializeComponent();
            // Layout depends on the final page height, so sizing is redone on every size change
            // rather than once at construction.
            this.SizeChanged += ScreenSizeChanged;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // When logged out, the title and button state are left as they are.
            if (!App._loggedin)
            {
                return;
            }

            this.Title = "SCAN CODE";

            Console.WriteLine("scanpage appears");
            
            RefreshPage();
        }



        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Console.WriteLine("scanpage disappears");

        }

        /// <summary>
        /// The checks run in priority order and the first that applies stops the rest: an active
        /// station always wins over the scan UI, and a background state skips the card and
        /// connection checks.
        /// </summary>
        private void RefreshPage()
        {
            if (App._checkingappstatus)
            {
                return;
            }

            if (App._currentstation != null)
            {
                AppShell.Current.goToChargePage();
                return;
            }

            if (App._backgroundactive)
            {
                return;
            }

            if (App._scancompleteactive)
            {
                MessagingCenter.Send(this, "resetscancomplete");
            }

            // This must run before checkInternet, which reads addcardbutton.IsVisible to pick its
            // alert text.
            CheckCardonfile();

            checkInternet();

        }

        async void OnRecentButtonClicked(object sender, EventArgs e)
        {
            //handle recent charger button press
            this.Title = "";
            await Navigation.PushAsync(new RecentChargers());
        }

        async void OnEnterButtonClicked(object sender, EventArgs e)
        {
            // The prompt limits input to 5 characters on a numeric keyboard; Cancel or empty input
            // returns null or empty, so nothing is stored or pushed.
            var result = await DisplayPromptAsync("Sysanix ID", "Enter the number from the code sticker",
                "OK", "Cancel", null, 5, Keyboard.Numeric);

            if (!String.IsNullOrEmpty(result))
            {
                // The title is cleared before leaving; OnAppearing sets it again when the page
                // returns while logged in.
                this.Title = "";

                App.Current.SetQRcode(result);
                App.Current.SetScanCompleteActive(true);

                await Navigation.PushAsync(new ScanComplete());
            }
        }

        async void OnScanButtonClicked(object sender, EventArgs e)
        {
            // Preset code used when the device is not physical, such as an emulator, where the
            // camera scan is skipped entirely.
            string qrcode = "70";

            if (DeviceInfo.DeviceType == DeviceType.Physical)
            {
                var options = new ZXing.Mobile.MobileBarcodeScanningOptions();
                options.PossibleFormats = new List<ZXing.BarcodeFormat>
                {
                    ZXing.BarcodeFormat.QR_CODE
                };
                var scanner = new ZXing.Mobile.MobileBarcodeScanner();
                var result = await scanner.Scan(options);

                // A null result means no code was read, so the flags are left untouched and the
                // page stays put.
                if (result == null)
                {
                    return;
                }

                qrcode = result.Text;
            }


            this.Title = "";

            App.Current.SetQRcode(qrcode);
            App.Current.SetScanCompleteActive(true);

            await Navigation.PushAsync(new ScanComplete());
        }

        private async void checkInternet()
        {
            if (!App.Current.CheckInternet())
            {
                string message = "You are not connected to the Internet. You may scan or enter the Sysanix ID now, and your charge will begin when connection is established.";
                // With no card on file the message leaves out the promise that charging starts
                // later, since the charge buttons are hidden in that state.
                if (addcardbutton.IsVisible)
                {
                    message = "You are not connected to the Internet. Some functionality may not be available.";
                }
                await DisplayAlert("Sysanix", message, "OK");
                return;
            }
        }

        async void OnHelpLabelClicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new ScanHelpModal());
        }

        async void ShowStripeModal(object sender, System.EventArgs e)
        {
            await Navigation.PushModalAsync(new StripeModal());

            CheckCardonfile();
        }

        private void CheckCardonfile()
        {
            // Exactly one of the two controls is visible at a time: buttonrow when a card is
            // stored, otherwise addcardbutton.
            if (App._sysanixuser.iscardonfile)
            {
                buttonrow.IsVisible = true;
                addcardbutton.IsVisible = false;
            }
            else
            {
                buttonrow.IsVisible = false;
                addcardbutton.IsVisible = true;
            }
        }

        void ScreenSizeChanged(object sender, System.EventArgs e)
        {
            logoframe.WidthRequest = this.Width;

            if (Device.RuntimePlatform == Device.iOS)
            {

                // Thickness is a struct, so the margin is copied, edited and assigned back;
                // changing the copy alone would not move the view.
                var containermargin = flexcontainer.Margin;
                if (this.Height > ScreenSizes.iNotch)
                {
                    containermargin.Top = AppConstants.FlexMarginNotch;

                    var navmargin = floatingnav.Margin;
                    navmargin.Bottom = AppConstants.NavMarginNotch;
                    floatingnav.Margin = navmargin;

                }
                else
                {
                    containermargin.Top = AppConstants.FlexMarginiPhone;
                }

                flexcontainer.Margin = containermargin;

            }

            // The small nav applies on every platform at or below the iPhonePro height,
            // independently of the basis chain below.
            if (this.Height <= ScreenSizes.iPhonePro)
            {
                floatingnav.UseSmallNav();
            }

            // The checks go from smallest to largest threshold and the first match wins; for
            // example, a height at or below iPhoneSE gets a 0.3 relative basis (30%) plus the
            // smaller logo and padding, while heights above iPhonePro keep the basis from XAML.
            if (this.Height <= ScreenSizes.iPhoneSE)
            {
                FlexLayout.SetBasis(logoframe, new FlexBasis(0.3f, true));

                logoimage.WidthRequest = 240;
                logoimage.HeightRequest = 62;

                var textPadding = textframe.Padding;
                textPadding.Top = 20;
                textframe.Padding = textPadding;
            }
            else if (this.Height <= ScreenSizes.iPhoneSE2)
            {
                FlexLayout.SetBasis(logoframe, new FlexBasis(0.35f, true));

            }
            else if (this.Height <= ScreenSizes.iPhonePlus)
            {
                FlexLayout.SetBasis(logoframe, new FlexBasis(0.43f, true));

            }
            else if (this.Height <= ScreenSizes.iPhonePro)
            {
                FlexLayout.SetBasis(logoframe, new FlexBasis(0.45f, true));
            }

            // Runs after the iOS-named chain, so on Android a height at or below AndroidHDPI
            // overrides whatever basis that chain chose with 0.25.
            if (Device.RuntimePlatform == Device.Android)
            {
                if (this.Height <= ScreenSizes.AndroidHDPI)
                {
                    FlexLayout.SetBasis(logoframe, new FlexBasis(0.25f, true));

                    logoimage.WidthRequest = 195;
                    logoimage.HeightRequest = 50;

                    var textPadding = textframe.Padding;
                    textPadding.Top = 15;
                    textframe.Padding = textPadding;

                    buttonrow.Margin = new Thickness(0, 0, 0, 12);
                    addcardbutton.Margin = new Thickness(0, 0, 0, 12);
                    recentbutton.Margin = new Thickness(0, 0, 0, 12);

                }

            }

        }
    }
}
