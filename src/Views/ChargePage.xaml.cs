/*
 * Drives the charging screen for the station held in App._currentstation. On first appearance or a
 * "refreshpage" message, it either starts a new charge through ChargerAPI or resumes display of
 * one already marked active. A 30-second timer polls ChargerStatusAPI on a background task,
 * returns to the main thread, and either refreshes the readings or, on a terminal status,
 * schedules a notification and calls ExitChargePage. ExitChargePage is the shared teardown path:
 * it clears the station, nulls the API objects and resets the flags, which also makes a running
 * timer stop on its next tick. Layout is adjusted separately on size changes by comparing Height
 * against ScreenSizes bounds.
 */
using Sysanix.Controls;
using Sysanix.Models;


using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Linq;

using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Sysanix.Views
{
    public partial class ChargePage : ContentPage
    {
        /// <summary>
        /// Created lazily by RefreshPage from the current station's serial number and used for both
        /// StartCharge and StopCharge. ExitChargePage nulls it, so the next charge gets a fresh
        /// object.
        /// </summary>
        ChargerAPI chargerequest;
        /// <summary>
        /// Besides holding the latest poll result, its object identity acts as a generation token.
        /// BeginTimer captures it, and a tick or late reply whose captured object no longer matches
        /// this field is dropped, for example after ExitChargePage nulled it.
        /// </summary>
        ChargerStatusAPI chargestatus;
        /// <summary>
        /// Only assigned by CheckCurrentCharger; kept as a field so ExitChargePage can null it with
        /// the others.
        /// </summary>
        ChargerCurrentAPI currentcharger;

        /// <summary>
        /// Cleared in OnDisappearing. ExitChargePage navigates to the scan page only while this is
        /// true and the app is not asleep.
        /// </summary>
        bool pageactive = true;
        TimeSpan elapsed;
        Animation rotation;
        int gaugelevel;

        /// <summary>
        /// Makes OnAppearing call RefreshPage only on the first appearance; later refreshes come
        /// from the "refreshpage" message.
        /// </summary>
        bool pageinit;
        /// <summary>
        /// Guards BeginTimer against starting a second timer; ExitChargePage clears it so a later
        /// charge can start one.
        /// </summary>
        bool timeractive;
        /// <summary>
        /// Set once a charge is running and cleared while a stop request is in flight, so repeated
        /// taps send one StopCharge at a time.
        /// </summary>
        bool enablestopbutton;
        /// <summary>
        /// Tells UpdateChargeDisplay whether the running-state visuals (green spinner, stop image,
        /// rotation, address) were already set up by StartChargeDisplay or an earlier update.
        /// </summary>
        bool displaystarted;

        INotificationManager notificationManager;

        public ChargePage()
        {
            InitializeComponent();
            notificationManager = DependencyService.Get<INotificationManager>();
            SizeChanged += ScreenSizeChanged;
            // A second trigger for RefreshPage besides the first OnAppearing, so the page can
            // re-check charge state while it stays alive.
            MessagingCenter.Subscribe<AppShell>(this, "refreshpage", (sender) =>
            {
                System.Console.WriteLine("chargepage message");
                RefreshPage();
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            System.Console.WriteLine("chargepage appears");
            System.Console.WriteLine("Charge page: " + Shell.Current.CurrentState.Location);
            pageactive = true;

            // A logged-out user gets the teardown instead of any charge logic, and the return
            // skips RefreshPage.
            if (!App._loggedin)
            {
                ExitChargePage();
                return;
            }

            if (!pageinit)
            {
                pageinit = true;
                RefreshPage();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            pageactive = false;
            System.Console.WriteLine("chargepage disappears");
        }

        private void RefreshPage()
        {
            // While App._checkingappstatus is set, the refresh is skipped entirely. It runs again
            // only on the next "refreshpage" message, since OnAppearing refreshes just once.
            if (App._checkingappstatus)
            {
                return;
            }

            System.Console.WriteLine("refresh chargepage");

            if (App._currentstation == null)
            {
                System.Console.WriteLine("refresh: no current station");
                ExitChargePage();
                return;
            }

            // Both API objects are built once per charge from the station serial. Because
            // ExitChargePage nulls them, the first refresh after an exit builds new ones and so a
            // new timer generation.
            if (chargerequest == null)
            {
                chargerequest = new ChargerAPI(App._currentstation.sSerialNo);
            }

            if (chargestatus == null)
            {
                chargestatus = new ChargerStatusAPI(App._currentstation.sSerialNo, 0);
            }

            // An active charge is resumed from the cached App._chargestatus rather than restarted.
            // Disconnected, Failed and None end it at once, and Complete ends it only when
            // charging time was recorded; Complete with zero seconds is left to the timer, which
            // checks it through CheckCurrentCharger.
            if (App._chargeactive)
            {
                System.Console.WriteLine("refresh: charge active");
                if (App._chargestatus != null)
                {
                    string displaystatus = App._chargestatus.status;
                    System.Console.WriteLine("refresh: charge status " + displaystatus);
                    if (displaystatus == "Disconnected" || displaystatus == "Failed" || displaystatus == "None")
                    {
                        ExitChargePage();
                        return;
                    }
                    else if (displaystatus == "Complete" && App._chargestatus.chargingTimeTotalSeconds != 0)
                    {
                        ExitChargePage();
                        return;
                    }
                }
                // With no cached status, UpdateChargeDisplay still sets up the running visuals and
                // leaves the readings as they were.
                UpdateChargeDisplay();
                BeginTimer();
            }
            else
            {
                // App does not mark a charge active, so a new one is requested for the current
                // station.
                System.Console.WriteLine("refresh: init new charge");
                InitNewCharge();
            }
        }

        public async void InitNewCharge()
        {
            System.Console.WriteLine("init new charge");

            // Readings are cleared and the activity indicator runs while StartCharge is awaited.
            kwh.Text = "--";
            duration.Text = "--";
            amount.Text = "--";
            updatedisplay.Text = "CONNECTING TO CHARGER";
            ai.IsRunning = true;
            ai.IsVisible = true;
            System.Console.WriteLine("START NEW CHARGE: " + App._currentstation.sQRCode);
            
            await chargerequest.StartCharge();

            ai.IsRunning = false;
            ai.IsVisible = false;

            // The outcome follows chargerequest.status. 200 moves to the running display, and 403
            // tears down without an alert, matching how every other 403 reply on this page is
            // handled. Any other code shows CONNECTION FAILED, alerts, then tears down.
            if (chargerequest.status == 200)
            {
                System.Console.WriteLine("charge started");
                StartChargeDisplay();
            }
            else if (chargerequest.status == 403)
            {
                ExitChargePage();
                return;
            }
            else
            {
                updatedisplay.Text = "CONNECTION FAILED";
                chargebutton.Source = "chargestopblank.png";
                await DisplayAlert("Sysanix", "Unable to start charge. Please try again.", "OK");
                ExitChargePage();
            }
        }

        public void StartChargeDisplay()
        {
            // Marking the charge active in App makes later refreshes take the resume branch and
            // lets the timer callback keep returning true.
            App.Current.SetChargeActive(true);
            enablestopbutton = true;
            displaystarted = true;
            spinner.Source = "chargespinnergreen.png";
            chargebutton.Source = "chargestop.png";
            // Rotates the spinner 0 to 360 over 2000 ms at a 16 ms rate. The finished callback
            // snaps it back to 0, and the repeat callback returning true loops it until
            // ExitChargePage aborts the animation named "rotate".
            rotation = new Animation(v => spinner.Rotation = v, 0, 360);
            rotation.Commit(this, "rotate", 16, 2000, null, (v, c) => spinner.Rotation = 0, () => true);
            kwh.Text = "--";
            duration.Text = "--";
            amount.Text = "--";
            // Time in h:mm tt form, for example "CHARGING 3:07 PM"; later polls replace it with
            // "UPDATED ...".
            updatedisplay.Text = "CHARGING " + DateTime.Now.ToString("h:mm tt");
            displayaddress.Text = StationAddress;
            // BeginTimer returns at once if a timer is already running.
            BeginTimer();
        }

        public void UpdateChargeDisplay()
        {
            // Same setup as StartChargeDisplay, except the readings are not reset and App is not
            // told. This path is reached when RefreshPage resumes a charge that App already marks
            // active.
            if (!displaystarted)
            {
                enablestopbutton = true;
                displaystarted = true;
                spinner.Source = "chargespinnergreen.png";
                chargebutton.Source = "chargestop.png";
                rotation = new Animation(v => spinner.Rotation = v, 0, 360);
                rotation.Commit(this, "rotate", 16, 2000, null, (v, c) => spinner.Rotation = 0, () => true);
                displayaddress.Text = StationAddress;
            }

            if (App._chargestatus != null)
            {
                kwh.Text = App._chargestatus.displaykwh;
                amount.Text = App._chargestatus.displaycost;
                updatedisplay.Text = "UPDATED " + DateTime.Now.ToString("h:mm tt");
                // Minutes become h:mm text, for example 75 minutes gives a TimeSpan of 1:15:00 and
                // the text "1:15".
                elapsed = TimeSpan.FromMinutes(App._chargestatus.chargingTimeTotalMinutes);
                duration.Text = elapsed.ToString(@"h\:mm");
                // In beta mode the gauge follows time, using elapsed.Minutes, which is the minute
                // component only: 75 minutes gives 15 * 5 = 75, and 20 minutes gives 100.
                // Otherwise the kWh value is truncated, so 12.8 gives 12. Either way the level is
                // capped at 100.
                if (App._betamode)
                {
                    gaugelevel = (elapsed.Minutes * 5);
                } else
                {
                    gaugelevel = (int)App._chargestatus.kwh;
                }
                if (gaugelevel > 100) { gaugelevel = 100; }
                // The returned Task is not awaited, so this method finishes while the gauge
                // animates on its own.
                LoadActivityGauge(gaugelevel);
            }
            
        }


        // exit charge page

        private void ExitChargePage()
        {
            // Shared teardown for every end of a charge, a stop, a 403 reply or a missing station.
            // It clears the station in App, drops the API objects and flags, resets the visuals
            // and readings, and may navigate to the scan page.
            System.Console.WriteLine("exit charge page");

            App.Current.DeleteCurrentStation();
            chargerequest = null;
            // Nulling chargestatus breaks the match with the object BeginTimer captured. The
            // running timer then returns false on its next tick, and any reply still in flight is
            // ignored.
            chargestatus = null;
            currentcharger = null;
            // Reset so BeginTimer can start a fresh timer for the next charge.
            timeractive = false;
            enablestopbutton = false;
            displaystarted = false;
            spinner.Source = "chargespinnergray.png";
            chargebutton.Source = "chargestopblank.png";

            // Stops the looping "rotate" animation committed by StartChargeDisplay or
            // UpdateChargeDisplay.
            this.AbortAnimation("rotate");

            kwh.Text = "--";
            duration.Text = "--";
            amount.Text = "--";
            updatedisplay.Text = "AWAITING CHARGE";
            displayaddress.Text = "";
            
            // Navigation is skipped while the app sleeps or another page is showing. The page is
            // still reset, so it shows AWAITING CHARGE when seen again.
            if (!App._appsleep && pageactive)
            {
                AppShell.Current.goToScanPage();
            }
        }


        // stop charge button event 

        private async void OnStopButtonClicked(object sender, EventArgs e)
        {
            // The flag doubles as a lock. It is cleared before the await and restored only when
            // StopCharge fails, so taps during the request are ignored.
            if (!enablestopbutton) { return; }
            System.Console.WriteLine("stop charge button");
            enablestopbutton = false;
            chargebutton.Source = "chargestopblank.png";

            ai.IsRunning = true;
            ai.IsVisible = true;

            int result = await chargerequest.StopCharge();

            ai.IsRunning = false;
            ai.IsVisible = false;

            // 403 is handled like success and tears the page down. Any other code re-enables the
            // stop button so the user can retry.
            if (result == 200 || result == 403)
            {
                ExitChargePage();
            } else
            {
                enablestopbutton = true;
                chargebutton.Source = "chargestop.png";
                await DisplayAlert("Sysanix", "Unable to stop charge. Please try again", "OK");
            }
        }


        // charge finished

        private async void ChargeFinished()
        {
            // Defaults to the moment this runs. It is replaced by the first transaction's
            // tDisconnect when the list loads with status 200, is not empty and that field is set.
            string finishtime = DateTime.Now.ToString("h:mm tt");

            TransactionAPI transactionapi = new TransactionAPI();
            await transactionapi.GetTransactions();

            if (transactionapi.status == 200)
            {
                if (transactionapi.transactions.Any())
                {
                    Transaction firstresult = transactionapi.transactions.First();
                    if (!string.IsNullOrEmpty(firstresult.tDisconnect))
                    {
                        // DateTime.Parse reads the text with the current culture and throws on
                        // text it cannot read.
                        finishtime = DateTime.Parse(firstresult.tDisconnect).ToString("h:mm tt");
                    }
                }
            } 
            else if (transactionapi.status == 403)
            {
                ExitChargePage();
                return;
            }

            string title = "Charge Complete";
            string message = "Your charge finished at " + finishtime + ".";
            notificationManager.ScheduleNotification(title, message);
        }


        // double-check for a charger in use

        private async void CheckCurrentCharger()
        {
            // Runs when the timer sees Complete with zero charging seconds. A 200 reply leaves the
            // charge and timer untouched, and 403 tears down silently. Any other status is handled
            // as a charge that never started, with a Charge Aborted notification before teardown.
            currentcharger = new ChargerCurrentAPI(0);
            await currentcharger.CurrentCharger();

            if (currentcharger.status == 200)
            {
                return;
            }
            else if (currentcharger.status == 403)
            {
                ExitChargePage();
                return;
            }

            App.Current.DeleteCurrentStation();

            string title = "Charge Aborted";
            string message = "Your charger was unable to start charging.";
            notificationManager.ScheduleNotification(title, message);

            ExitChargePage();
        }

        public string StationAddress
        {
            get
            {
                // Three lines for the address label (address, station id, rate), all read from
                // App._currentstation, which must be non-null when this is read.
                return string.Format("{0}\n{1}\n{2}", App._currentstation.displayaddress, App._currentstation.displayid, App._currentstation.displayrate);
            }
        }

        private async void ShowContactModal(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new ContactModal());
        }

        // status timer

        public void BeginTimer()
        {
            // Only one timer runs at a time. timerstatus captures the current chargestatus so each
            // callback can tell whether it still belongs to the current charge.
            if (timeractive) { return; }
            System.Console.WriteLine("starting timer");
            timeractive = true;
            ChargerStatusAPI timerstatus = chargestatus;

            // Device.StartTimer calls back on the main thread every 30 seconds and repeats while
            // the callback returns true. The first check returns false when there is no station or
            // chargestatus was replaced.
            Device.StartTimer(TimeSpan.FromSeconds(30), () =>
            {
                if (App._currentstation == null || chargestatus != timerstatus) { return false; }

                if (App._chargeactive)
                {
                    // Without internet the tick only shows CONNECTION LOST and returns true, so
                    // polling resumes once the connection is back.
                    if (!App.Current.CheckInternet())
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            updatedisplay.Text = "CONNECTION LOST " + DateTime.Now.ToString("h:mm tt");
                        });
                        return true;
                    }

                    // The status request runs off the UI thread. Its result is applied back on the
                    // main thread, where the labels and page state are touched.
                    Task.Factory.StartNew(async () =>
                    {
                        await timerstatus.ChargeStatus();

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The page may have exited, or begun another charge, while the request
                            // was out, so a reply for a superseded timerstatus is dropped.
                            if (chargestatus != timerstatus) { return; }
                            if (chargestatus.status == 403)
                            {
                                ExitChargePage();
                                return;
                            }

                            // A reply other than 200 or 403 keeps the timer running and only marks
                            // the display, leaving the last readings in place.
                            if (chargestatus.status != 200)
                            {
                                updatedisplay.Text = "CONNECTION LOST " + DateTime.Now.ToString("h:mm tt");
                                return;
                            }

                            string statusresult = chargestatus.progress.status;
                            System.Console.WriteLine("Charge status: " + statusresult);

                            // None exits quietly, while Disconnected and Failed each schedule a
                            // notification first. Complete hands off to CheckCurrentCharger when
                            // no charging seconds were recorded, or otherwise reports the finish
                            // through ChargeFinished. ChargeFinished is async void, so
                            // ExitChargePage runs before its transaction request returns.
                            if (statusresult == "None")
                            {
                                App.Current.DeleteCurrentStation();
                                ExitChargePage();
                            }
                            else if (statusresult == "Disconnected")
                            {
                                App.Current.DeleteCurrentStation();

                                string title = "Charger Offline";
                                string message = "Your charger is not accessible to the network.";
                                notificationManager.ScheduleNotification(title, message);

                                ExitChargePage();
                            }
                            else if (statusresult == "Failed")
                            {
                                App.Current.DeleteCurrentStation();

                                string title = "Charger Failed";
                                string message = "Your charger has failed to complete charging.";
                                notificationManager.ScheduleNotification(title, message);

                                ExitChargePage();
                            }
                            else if (statusresult == "Complete")
                            {
                                if (chargestatus.progress.chargingTimeTotalSeconds == 0)
                                {
                                    CheckCurrentCharger();
                                }
                                else
                                {
                                    System.Console.WriteLine("timer: charge complete (" + App._currentstation.sQRCode + ")");
                                    App.Current.DeleteCurrentStation();
                                    ChargeFinished();
                                    ExitChargePage();
                                }
                            }

                            // Any other status is stored in App and shown. Because this check
                            // follows the branches above, it only updates when the charge is still
                            // marked active.
                            if (App._chargeactive)
                            {
                                System.Console.WriteLine("timer: charge continue (" + App._currentstation.sQRCode + ")");
                                App.Current.SetChargeStatus(chargestatus.progress);
                                UpdateChargeDisplay();
                            }
                        });
                    });
                }

                // Read when this tick runs, before the background request answers, so the outcome
                // of this tick's request only affects later ticks.
                return App._chargeactive;
            });
        }

        private async Task LoadActivityGauge(int GaugeValue)
        {
            // After a 500 ms pause the ring climbs in steps of 5 every 40 ms, then lands on the
            // exact value. For example, 37 shows 0, 5, ... 35 (8 steps, 320 ms) and then 37. A
            // value of 0 or less skips the loop and is set directly.
            await Task.Delay(500);

            for(int i=0; i< GaugeValue; i += 5)
            {
                chargering.GaugeValue = i;
                await Task.Delay(40);
            }
            chargering.GaugeValue = GaugeValue;
            
        }

        private void ScreenSizeChanged(object state, EventArgs e)
        {

            // iOS only: a height above ScreenSizes.iNotch gets the notch top margin for the
            // content and a bottom margin for the floating nav. Thickness is a value type, so each
            // margin is copied, edited and assigned back to take effect.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Thickness containermargin = flexcontainer.Margin;

                if (Height > ScreenSizes.iNotch)
                {
                    containermargin.Top = AppConstants.FlexMarginNotch;
                    Thickness navmargin = floatingnav.Margin;
                    navmargin.Bottom = AppConstants.NavMarginNotch;
                    floatingnav.Margin = navmargin;
                } else
                {
                    containermargin.Top = AppConstants.FlexMarginiPhone;
                }

                flexcontainer.Margin = containermargin;
            }


            // Independent of the chain below, a height up to the iPhonePro bound gets the small
            // nav.
            if (Height <= ScreenSizes.iPhonePro)
            {
                floatingnav.UseSmallNav();
            }


            // The else-if chain applies only the first branch whose bound the height meets, and it
            // runs on every platform. The Android block afterwards then overrides some of the same
            // ring settings.
            if (Height <= ScreenSizes.iPhoneSE)
            {
                buttongrid.WidthRequest = 300;
                buttongrid.HeightRequest = 195;
                // The Grid is built only to borrow its row and column definitions. Its columns 30
                // + 240 + 30 add up to the 300 WidthRequest set above.
                Grid grid = new Grid
                {
                    RowDefinitions = {
                        new RowDefinition {Height = 30},
                        new RowDefinition {Height = 140}
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition {Width = 30},
                        new ColumnDefinition {Width = 240},
                        new ColumnDefinition {Width = 30}
                    }
                };
                buttongrid.RowDefinitions = grid.RowDefinitions;
                buttongrid.ColumnDefinitions = grid.ColumnDefinitions;
                chargebutton.WidthRequest = 120;
                chargebutton.HeightRequest = 120;
                chargering.BarWidth = 100;
                chargering.BarHeight = 100;
                chargering.GaugeWidth = 15;
                Thickness buttonmargin = chargering.Margin;
                buttonmargin.Top = -45;
                chargering.Margin = buttonmargin;
                Thickness chargebuttonmargin = chargebutton.Margin;
                chargebuttonmargin.Bottom = 0;
                chargebutton.Margin = chargebuttonmargin;
                Thickness buttongridmargin = buttongrid.Margin;
                buttongridmargin.Bottom = 0;
                buttongrid.Margin = buttongridmargin;
                Thickness statusmargin = statusdisplay.Margin;
                statusmargin.Top = 0;
                statusmargin.Bottom = 5;
                statusdisplay.Margin = statusmargin;
                // This branch hides the station title; the next branch keeps it visible with a
                // 5-unit top margin instead.
                stationtitle.IsVisible = false;
                navspacer.HeightRequest = 100;
            }
            else if (Height <= ScreenSizes.iPhoneSE2)
            {
                buttongrid.WidthRequest = 300;
                buttongrid.HeightRequest = 195;
                Grid grid = new Grid
                {
                    RowDefinitions = {
                        new RowDefinition {Height = 30},
                        new RowDefinition {Height = 140}
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition {Width = 30},
                        new ColumnDefinition {Width = 240},
                        new ColumnDefinition {Width = 30}
                    }
                };
                buttongrid.RowDefinitions = grid.RowDefinitions;
                buttongrid.ColumnDefinitions = grid.ColumnDefinitions;
                chargebutton.WidthRequest = 120;
                chargebutton.HeightRequest = 120;
                chargering.BarWidth = 100;
                chargering.BarHeight = 100;
                chargering.GaugeWidth = 15;
                Thickness buttonmargin = chargering.Margin;
                buttonmargin.Top = -45;
                chargering.Margin = buttonmargin;
                Thickness chargebuttonmargin = chargebutton.Margin;
                chargebuttonmargin.Bottom = 0;
                chargebutton.Margin = chargebuttonmargin;
                Thickness buttongridmargin = buttongrid.Margin;
                buttongridmargin.Bottom = 0;
                buttongrid.Margin = buttongridmargin;
                Thickness statusmargin = statusdisplay.Margin;
                statusmargin.Top = 0;
                statusmargin.Bottom = 5;
                statusdisplay.Margin = statusmargin;
                Thickness stationtitlemargin = stationtitle.Margin;
                stationtitlemargin.Top = 5;
                stationtitle.Margin = stationtitlemargin;
                navspacer.HeightRequest = 100;
            }
            else if (Height <= ScreenSizes.iPhonePlus)
            {
                buttongrid.WidthRequest = 300;
                buttongrid.HeightRequest = 195;
                Grid grid = new Grid
                {
                    RowDefinitions = {
                        new RowDefinition {Height = 30},
                        new RowDefinition {Height = 140}
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition {Width = 30},
                        new ColumnDefinition {Width = 240},
                        new ColumnDefinition {Width = 30}
                    }
                };
                buttongrid.RowDefinitions = grid.RowDefinitions;
                buttongrid.ColumnDefinitions = grid.ColumnDefinitions;
                // Larger button (140) and ring bar (170) than the two branches above, with the
                // ring's top margin at -73 instead of -45. GaugeWidth is not set here.
                chargebutton.WidthRequest = 140;
                chargebutton.HeightRequest = 140;
                chargering.BarWidth = 170;
                chargering.BarHeight = 170;
                Thickness buttonmargin = chargering.Margin;
                buttonmargin.Top = -73;
                chargering.Margin = buttonmargin;
                Thickness chargebuttonmargin = chargebutton.Margin;
                chargebuttonmargin.Bottom = 0;
                chargebutton.Margin = chargebuttonmargin;
                Thickness buttongridmargin = buttongrid.Margin;
                buttongridmargin.Bottom = 0;
                buttongrid.Margin = buttongridmargin;
                Thickness statusmargin = statusdisplay.Margin;
                statusmargin.Top = 0;
                statusmargin.Bottom = 10;
                statusdisplay.Margin = statusmargin;
                Thickness stationtitlemargin = stationtitle.Margin;
                stationtitlemargin.Top = 5;
                stationtitle.Margin = stationtitlemargin;
                navspacer.HeightRequest = 155;
            }
            else if (Height <= ScreenSizes.iPhonePro)
            {
                navspacer.HeightRequest = 130;
            }
            else if (Height >= ScreenSizes.iPhoneMax)
            {
                // On heights at or above the iPhoneMax bound, only displays with a density of 2
                // get these ring sizes; other densities keep their current values.
                if (DeviceDisplay.MainDisplayInfo.Density == 2)
                {
                    chargering.HeightRequest = 300;
                    chargering.BarWidth = 140;
                    chargering.BarHeight = 140;
                    chargering.GaugeWidth = 20;
                    Thickness chargeringmargin = chargering.Margin;
                    chargeringmargin.Top = -42;
                    chargering.Margin = chargeringmargin;
                }
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                // One margin copy is edited by whichever branch matches and written back once
                // after the branches, since Thickness is a value type.
                Thickness chargeringmargin = chargering.Margin;
                // The shortest Android heights get the smallest ring and hide the station title,
                // address and divider.
                if (Height <= ScreenSizes.AndroidHDPI)
                {
                    buttongrid.HeightRequest = 170;
                    chargering.BarWidth = 70;
                    chargering.BarHeight = 70;
                    chargering.GaugeWidth = 10;
                    chargeringmargin.Top = -38;
                    stationtitle.IsVisible = false;
                    displayaddress.IsVisible = false;
                    stationdivider.IsVisible = false;
                }
                else if (Height <= ScreenSizes.AndroidPixel)
                {
                    chargering.BarWidth = 120;
                    chargering.BarHeight = 120;
                    chargeringmargin.Top = -35;
                }
                else
                {
                    chargering.BarWidth = 250;
                    chargering.BarHeight = 250;
                    chargeringmargin.Top = -60;
                }
                chargering.Margin = chargeringmargin;
            }
        }

    }
}
