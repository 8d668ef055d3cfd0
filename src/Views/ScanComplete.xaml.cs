/*
 * Runs the screen shown after a station code is scanned. It looks the code up, handles errors,
 * offline and slow-network fallbacks and the subscription check, then hands the station to the
 * charge page. OnAppearing calls RefreshPage, which either leaves the work to the background
 * checker or calls getStation. On success getStation runs prepStation and a three-second countdown
 * to OnStartChargeClicked. MessagingCenter handlers set up in the constructor let the background
 * checker and the subscription modal finish or cancel the flow. ResetPage sets pagecomplete, which
 * turns every handler into a no-op and makes any later refresh pop to root.
 */
using System;
using Sysanix.Models;
using Sysanix.Background;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sysanix.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ScanComplete : ContentPage
	{
        private string alertunavailable = "That station is not available for charging.";
        private string alertnotfound = "Station not found. Please try again.";
        public SysanixStationAPI stationrequest;
        /// <summary>
        /// Gates the automatic start: the countdown only starts charging while this is still true,
        /// and ResetPage and both background fallbacks clear it.
        /// </summary>
        private bool pageactive = true;
        /// <summary>
        /// Set while the subscription modal is pending, so a refresh during that time does not
        /// submit the code again.
        /// </summary>
        private bool submodalactive;
        /// <summary>
        /// Passed as the second argument to SysanixStationAPI for each lookup.
        /// </summary>
        private int timeout = 5;
        /// <summary>
        /// Once ResetPage sets this, the page is finished and it is never cleared again.
        /// </summary>
        private bool pagecomplete = false;
        /// <summary>
        /// Set by StartLowSignalBackground so that a lookup finishing late is ignored and the
        /// background request is sent only once per lookup.
        /// </summary>
        private bool androidtimeout = false;
        /// <summary>
        /// Set when the lookup has returned in time, which tells the Android watchdog timer not to
        /// fall back.
        /// </summary>
        private bool stationapivalid = false;
        INotificationManager notificationManager;

        public ScanComplete()
		{
            InitializeComponent();
            notificationManager = DependencyService.Get<INotificationManager>();
            NavigationPage.SetHasBackButton(this, false);
            this.SizeChanged += ScreenSizeChanged;
            Console.WriteLine("scancomplete init");

            // Each handler first returns if the page is already complete, so the subscriptions
            // stay harmless after ResetPage.
            MessagingCenter.Subscribe<TriggerBackgroundStation>(this, "CheckStation", (message) => {
                 if (pagecomplete) return;
                Console.WriteLine("Checking BackgroundStation");
                BackgroundStation backgroundstation = new BackgroundStation();
                backgroundstation.CheckStation();
            });

            // Acts only while the background checker owns the flow. It then gives up the scan and
            // returns to the root page.
            MessagingCenter.Subscribe<BackgroundStation>(this, "unavailable", (sender) => {
                if (pagecomplete) return;
                Console.WriteLine("unavailable received");
                if (App._backgroundactive == false) return;
                ResetPage();
                Device.BeginInvokeOnMainThread(async () => { await Navigation.PopToRootAsync(); });
            });

            // The background checker found a station that needs a subscription. Its request is
            // moved onto this page and cleared from App, so the modal's answer can complete it
            // here.
            MessagingCenter.Subscribe<BackgroundStation>(this, "subscriptionrequired", (sender) => {
                if (pagecomplete) return;
                Console.WriteLine("subscriptionrequired received");
                if (App._backgroundactive == false) return;
                App.Current.SetBackgroundActive(false);
                submodalactive = true;
                stationrequest = App._stationrequest;
                App.Current.SetStationRequest(null);
                App.Current.SetSubscriptionRequested(true);
                Device.BeginInvokeOnMainThread(async () => { await AppShell.Current.Navigation.PushModalAsync(new SubscriptionModal()); });
            });

            // Runs the same for a station found in the foreground (getStation) or by the
            // background checker, because both leave it in stationrequest.
            MessagingCenter.Subscribe<SubscriptionModal>(this, "subscriptionenabled", (sender) => {
                if (pagecomplete) return;
                Console.WriteLine("subscriptionenabled received");
                ClearSubscriptionModal();
                Device.BeginInvokeOnMainThread(() => {
                    // Without a stored request there is no station to charge, so the scan is
                    // abandoned.
                    if (stationrequest == null)
                    {
                        Console.WriteLine("subscriptionenabled: no station available");
                        CancelPage();
                        return;
                    }
                    App.Current.SetQRcode(null);
                    App.Current.SetCurrentStation(stationrequest.station);
                    ResetPage();
                    AppShell.Current.goToChargePage();
                });
            });

            MessagingCenter.Subscribe<SubscriptionModal>(this, "subscriptiondeclined", (sender) => {
                if (pagecomplete) return;
                Console.WriteLine("subscriptiondeclined received");
                ClearSubscriptionModal();
                Device.BeginInvokeOnMainThread(() => { CancelPage(); });
            });

            // Acts only in background mode and pops without animation.
            MessagingCenter.Subscribe<BackgroundStation>(this, "clearscancomplete", (sender) => {
                if (pagecomplete) return;
                Console.WriteLine("clearscancomplete received");
                if (App._backgroundactive == false) return;
                ResetPage();
                Device.BeginInvokeOnMainThread(async () => { await Navigation.PopToRootAsync(false); });
            });

            // Mirror of clearscancomplete: ScanPage's reset applies only when the background
            // checker is not active.
            MessagingCenter.Subscribe<ScanPage>(this, "resetscancomplete", (sender) => {
                if (pagecomplete) return;
                Console.WriteLine("resetscancomplete received");
                if (App._backgroundactive == true) return;
                ResetPage();
                Device.BeginInvokeOnMainThread(async () => { await Navigation.PopToRootAsync(false); });
            });

        }

		protected override void OnAppearing()
		{
			base.OnAppearing();
			Title = "STATION";
            if (!pagecomplete) Console.WriteLine("scancomplete appears");
            RefreshPage();
		}

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (!pagecomplete) Console.WriteLine("scancomplete disappears");
        }

        /// <summary>
        /// Runs on every appearance. Checks are ordered so that login, a finished page, pending
        /// background work and a pending modal all stop it before a new lookup is made.
        /// </summary>
        private async void RefreshPage()
        {
            if (!App._loggedin)
            {
                CancelPage();
                return;
            }

            // A completed page that appears again is simply removed.
            if (pagecomplete == true)
            {
                Console.WriteLine("scancomplete cancel refresh");
                await Navigation.PopToRootAsync();
                return;
            }

            // The background checker already holds the scan, so no foreground request is made.
            if (App._backgroundactive == true)
            {
                return;
            }

            if (submodalactive == true)
            {
                return;
            }

            if (String.IsNullOrEmpty(App._qrcode))
            {
                Console.WriteLine("no barcode");
                CancelPage();
                return;
            }

            // With no connection the page turns into a waiting message and asks the background
            // side to download later. Clearing pageactive keeps the countdown from starting.
            if (App.Current.CheckInternet() == false)
            {
                ai.IsRunning = false;
                spinnerlabel.Text = "You have entered Sysanix ID " + App._qrcode + ". Make sure your vehicle is plugged in. Your charge will start when Internet is available.";
                pageactive = false;
                App.Current.SetBackgroundActive(true);
                MessagingCenter.Send<StartBackgroundStation>(new StartBackgroundStation(), "Download");
                return;
            }
            getStation();
        }

        /// <summary>
        /// Looks up the scanned code and sends the outcome to the low-signal fallback, a cancel
        /// with or without alert, the subscription modal, or prepStation.
        /// </summary>
        private async void getStation()
        {
            androidtimeout = false;
            stationapivalid = false;
            if(Device.RuntimePlatform == Device.Android)
            {
                // One-shot 10-second watchdog on Android: if the lookup has not returned by then,
                // the page switches to background mode.
                Device.StartTimer(TimeSpan.FromSeconds(10), () =>
                {
                    if (stationapivalid == false)
                    {
                        Console.WriteLine("scancomplete: Android timer");
                        StartLowSignalBackground();
                    }
                    return false; // True = Repeat again, False = Stop the timer
                });
            }
            stationrequest = new SysanixStationAPI(App._qrcode, timeout);
            await stationrequest.SubmitQRcode();
            // The watchdog already switched to background mode, so this late result must not touch
            // the UI.
            if(androidtimeout == true)
            {
                return;
            }
            stationapivalid = true;
            ai.IsRunning = false;
            Console.WriteLine("Request status: "+stationrequest.status.ToString());
            // Status 990 takes the same low-signal path as the watchdog. If the watchdog already
            // fired, the call does nothing.
            if (stationrequest.status == 990)
            {
                StartLowSignalBackground();
                return;
            }
            if (stationrequest.status == 403)
            {
                CancelPage();
                return;
            }
            // Any status other than 990, 403 and 200 shows the code in the alert, for example
            // "Station not found. Please try again.(Error 404)".
            if ((stationrequest.status != 200))
            {
                await DisplayAlert("Sysanix", this.alertnotfound + "(Error " + stationrequest.status.ToString() + ")", "OK");
                CancelPage();
                return;
            }
            if (App.Current.StationAvailable(stationrequest.station) == false)
            {
                await DisplayAlert("Sysanix", this.alertunavailable, "OK");
                CancelPage();
                return;
            }

            // Only unsubscribed users are stopped. The modal's reply arrives through the
            // subscriptionenabled or subscriptiondeclined handlers.
            if ((stationrequest.station.isSubscriptionRequired == true) && (App._sysanixuser.issubscribed == false))
            {
                submodalactive = true;
                App.Current.SetSubscriptionRequested(true);
                await AppShell.Current.Navigation.PushModalAsync(new SubscriptionModal());

                return;
            }

            prepStation();
        }

        /// <summary>
        /// Shows the found station and arms the auto-start. A missing code or request leads back to
        /// the root page instead.
        /// </summary>
        private async void prepStation()
        {
            if ((String.IsNullOrEmpty((App._qrcode))) || (this.stationrequest == null))
            {
                Console.WriteLine("scancomplete prep station: no settings");
                App.Current.SetQRcode(null);
                ResetPage();
                await Navigation.PopToRootAsync();
                return;
            }

            // The code is cleared so that a later refresh cannot submit it again.
            App.Current.SetQRcode(null);
            this.station.BindingContext = stationrequest.station;
            this.spinnerpanel.IsVisible = false;
            this.station.IsVisible = true;
            this.actionpanel.IsVisible = true;
            pageactive = true;
            StartCountdown();
        }
        /// <summary>
        /// Shared by the Android watchdog and status 990. Sends "DownloadLarge", where the offline
        /// path sends "Download".
        /// </summary>
        private void StartLowSignalBackground()
        {
            if (androidtimeout == false)
            {
                androidtimeout = true;
                pageactive = false;
                ai.IsRunning = false;
                spinnerlabel.Text = "You have entered Sysanix ID " + App._qrcode + ". Make sure your vehicle is plugged in. Your charge will start when your Internet connection improves.";
                App.Current.SetBackgroundActive(true);
                MessagingCenter.Send<StartBackgroundStation>(new StartBackgroundStation(), "DownloadLarge");
            }
        }

        /// <summary>
        /// Ends the modal phase and also leaves background mode, because the modal's answer is now
        /// handled on this page.
        /// </summary>
        private void ClearSubscriptionModal()
        {
            submodalactive = false;
            App.Current.SetBackgroundActive(false);
            App.Current.SetSubscriptionRequested(false);
        }

        /// <summary>
        /// Used for every failed or abandoned scan: it finishes the page, drops the scanned code
        /// and returns to the root page.
        /// </summary>
        private async void CancelPage()
        {
            ResetPage();
            App.Current.SetQRcode(null);
            await Navigation.PopToRootAsync();
        }

        /// <summary>
        /// Marks the page finished and releases the background and scan-complete flags in App.
        /// After this every message handler ignores its input.
        /// </summary>
        public void ResetPage()
        {
            this.stationrequest = null;
            this.pageactive = false;
            this.submodalactive = false;
            pagecomplete = true;
            App.Current.SetBackgroundActive(false);
            App.Current.SetScanCompleteActive(false);
        }

        /// <summary>
        /// One-shot timer: after 3 seconds charging starts on its own, unless a tap, a cancel or a
        /// fallback cleared pageactive first.
        /// </summary>
        private void StartCountdown()
        {
            Device.StartTimer(TimeSpan.FromSeconds(3), () =>
            {
                if (this.pageactive == true)
                {
                    OnStartChargeClicked(null, null);
                }
                return false; // True = Repeat again, False = Stop the timer
            });
        }

        /// <summary>
        /// Reached by the button or by the countdown with null arguments. ResetPage runs before
        /// navigation, so a second trigger finds stationrequest null and returns.
        /// </summary>
        private void OnStartChargeClicked(object sender, EventArgs e)
        {
            if (this.stationrequest == null) return;
            App.Current.SetCurrentStation(this.stationrequest.station);
            ResetPage();
            AppShell.Current.goToChargePage();
        }

        void ReturnToScanPage(object sender, EventArgs e)
        {
            CancelPage();
        }

        /// <summary>
        /// Adjusts the layout to the page height. On iOS the top margin depends on whether the
        /// height passes ScreenSizes.iNotch. The size tiers are checked from smallest to largest,
        /// and heights above iPhonePlus keep the XAML values.
        /// </summary>
        void ScreenSizeChanged(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                Thickness containermargin = this.flexcontainer.Margin;
                if (Height > ScreenSizes.iNotch)
                {
                    containermargin.Top = AppConstants.FlexMarginNotch;
                }
                else
                {
                    containermargin.Top = AppConstants.FlexMarginiPhone;
                }
                this.flexcontainer.Margin = containermargin;
            }
            // Smallest tier: shrinks the icon to 90 and tightens the spacing and text around it.
            if(Height <= ScreenSizes.iPhoneSE)
            {
                this.plugicon.WidthRequest = 90;
                this.plugicon.HeightRequest = 90;
                Thickness plugiconmargin = this.plugicon.Margin;
                plugiconmargin.Bottom = 10;
                this.plugicon.Margin = plugiconmargin;

                this.congrats.FontSize = 24;
                Thickness congratspadding = this.congrats.Padding;
                congratspadding.Left = 20;
                congratspadding.Right = 20;
                this.congrats.Padding = congratspadding;
                Thickness congratsmargin = this.congrats.Margin;
                congratsmargin.Bottom = 10;
                this.congrats.Margin = congratsmargin;

                this.actionframe.HeightRequest = 200;
                Thickness actiontextmargin = this.actiontext.Margin;
                actiontextmargin.Top = 15;
                actiontextmargin.Bottom = 15;
                this.actiontext.Margin = actiontextmargin;
            }
            else if (Height <= ScreenSizes.iPhoneSE2)
            {
                this.plugicon.WidthRequest = 120;
                this.plugicon.HeightRequest = 120;
            }
            else if (Height <= ScreenSizes.iPhonePlus)
            {
                this.plugicon.WidthRequest = 180;
                this.plugicon.HeightRequest = 180;
            }

            // Runs after the tiers, so on a small Android screen its 60-unit icon and 20-point
            // font replace values set above, such as 90 and 24.
            if ((Device.RuntimePlatform == Device.Android) && (Height <= ScreenSizes.AndroidHDPI))
            {
                this.plugicon.WidthRequest = 60;
                this.plugicon.HeightRequest = 60;
                this.congrats.FontSize = 20;
            }
        }

    }
}
