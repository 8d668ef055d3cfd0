/*
 * Rebuilds the app's charging state whenever the page appears or the app sends the "appawake"
 * message, and then navigates to either the charge page or the scan page. RefreshStatus restores
 * stored settings and runs a chain of server checks in a fixed order: user, RFID cards, then
 * either the in-progress charge or the current charger, its status and its station. Each check
 * returns false or null to stop the chain, usually after one of the Exit methods has already
 * navigated away. The fields alertshown, internet and androidtimeout are shared across the chain,
 * so at most one of the guarded alerts appears per refresh and a connection problem seen early
 * changes how later checks behave.
 */
using System;
using System.Timers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Sysanix.Models;

namespace Sysanix.Views
{
    public partial class StatusPage : ContentPage
    {

        /// <summary>
        /// Passed to every API object created here.
        /// </summary>
        private int timeout       = 5;
        /// <summary>
        /// Set from CheckInternet at the start of each refresh, and later forced to false when a
        /// call returns status 990 or the Android timer fires, so every later check takes its
        /// offline branch.
        /// </summary>
        private bool internet     = true;
        /// <summary>
        /// Set by whichever alert is shown first in a refresh. Later guarded alerts are then
        /// skipped, so the user sees one message per refresh.
        /// </summary>
        private bool alertshown   = false;
        /// <summary>
        /// These two flags record whether CheckUser and CheckRFID got as far as a result. The
        /// Android timer reads them to decide whether the refresh has stalled.
        /// </summary>
        private bool userchecked  = false;
        private bool rfidchecked  = false;
        private bool androidtimeout = false;
        /// <summary>
        /// Counts refreshes so a pending Android timer can tell whether it still belongs to the
        /// current refresh.
        /// </summary>
        private int refreshes = 0;

        private string alerterror    = "Connection issues encountered. Some functionality may be limited or not available.";
        private string alertweak     = "Your Internet connection appears weak. Some functionality may be limited or not available.";
        private string alertinternet = "You are not connected to the Internet. Some functionality may not be available.";
        private string alertuser     = "Unable to restore user settings. Please log in and try again.";

        public StatusPage()
        {
            InitializeComponent();
            // Refreshes whenever App sends "appawake", even if the page is not newly appearing.
            MessagingCenter.Subscribe<App>(this, "appawake", (sender) =>
            {
				RefreshStatus();
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Skipped while the app is asleep or launching; a later wake message or appearance
            // does the refresh instead.
            if (App._appsleep || App._applaunch)
            {
                return;
            }
            RefreshStatus();
        }

        // refresh in reaction to app wakening from sleep
        private async void RefreshStatus()
        {
            // App._checkingappstatus stops a second refresh from running alongside this one. The
            // flag is set just below and cleared by the exit paths that navigate away.
            if (App._checkingappstatus)
            {
                return;
            }
            App.Current.SetCheckingAppStatus(true);
            
            System.Console.WriteLine("status page refresh");

            ai.IsVisible        = true;
            spinnerlabel.IsVisible = true;
            spinnerlabel.Text      = "Updating Status…";
            
            // Per-refresh state is reset here, before the checks start, so a stale flag from an
            // earlier refresh cannot suppress this refresh's alert or timeout.
            alertshown  = false;
            userchecked = false;
            rfidchecked = false;
            androidtimeout       = false;
            // Captured locally for the timer closure. Example: if refresh 1 has cleared the flag
            // and refresh 2 starts within 6 s, refreshes becomes 2, and refresh 1's timer sees 1
            // != 2 and does nothing.
            int refresh = ++refreshes;

            // The stored beta mode, QR code and user are restored before the checks, because
            // CheckUser and CheckChargerStatus compare against App._sysanixuser and App._qrcode.
            App.Current.RestoreBetaMode();
            App.Current.RestoreQRcode();
            App.Current.RestoreUser();

            internet = App.Current.CheckInternet();

            if (Device.RuntimePlatform == Device.Android)
            {
                // Runs once: the callback always returns false. After 6 s, if no alert has been
                // shown and either the user or RFID check has not finished, ExitTimeout abandons
                // the refresh.
                Device.StartTimer(new TimeSpan(0, 0, 6), () => {
                    System.Console.WriteLine("status: Android timer");
                    if (refresh != refreshes) { return false; }
                    if (!alertshown)
                    {
                        if (!userchecked || !rfidchecked) {
                            System.Console.WriteLine("status: Android timeout");
                            ExitTimeout();
                        }
                    }
                    return false;
                });
            }

            if (await CheckUser() == false)
            {
                return;
            }

            if (await CheckRFID() == false)
            {
                return;
            }

            // A charge already marked active only needs its progress fetched. The station-lookup
            // steps below are skipped.
            if (App._chargeactive)
            {
                await CheckChargeInProgress();
                return;
            }

            // With a subscription request or background activity pending, the page goes straight
            // to the scan page and does not query the charger.
            if (App._subscriptionrequested || App._backgroundactive)
            {
                App.Current.SetCheckingAppStatus(false);
                AppShell.Current.goToScanPage();
                return;
            }

            // Null means CheckChargeAvailable has already handled the failure, so there is nothing
            // more to do here.
            string serial = await CheckChargeAvailable();
            if (serial == null)
            {
                return;
            }

            if (await CheckChargerStatus(serial) == false)
            {
                return;
            }

            // Reached only when the charger reports a charge worth resuming. This step resolves
            // the serial number to a station and opens the charge page.
            await CheckCurrentStation(serial);

        }

        // refresh user details from server
        public async Task<bool> CheckUser()
        {

            System.Console.WriteLine("status: CheckUser");

            /* if no internet, try to carry on regardless */
            if (internet == false)
            {
                userchecked = true;
                if (App._sysanixuser == null)
                {
                    ExitStatusPage("nouser");
                    return false;
                }
                if (!alertshown)
                {
                    alertshown = true;
                    await DisplayAlert("Sysanix", alertinternet, "OK");
                }
                return true;
            }

            /* no need to refresh "user" if just refreshed by login page */
            if (App._sysanixuser != null)
            {
                TimeSpan diff = DateTime.Now.Subtract(App._userrefreshed);
                if (diff.TotalMinutes < 60 && !String.IsNullOrEmpty(App._sysanixuser.id))
                {
                    userchecked = true;
                    return true;
                }
            }

            SysanixUserAPI userapi = new SysanixUserAPI(timeout);
            await userapi.GetUser();
            if (userapi.status == 200)
            {
                userchecked = true;
                App.Current.SetUser(userapi.user);
                App.Current.SetUserRefreshed();
                return true;
            }
            else
            {
                // Any failure still counts as checked, so the Android timer will not treat it as a
                // stall.
                userchecked = true;
                // Without a cached user there is nothing to continue with, whatever the status
                // code.
                if (App._sysanixuser == null)
                {
                    ExitStatusPage("nouser");
                    return false;
                }
                // A 403 stops the chain here without navigating and without clearing the checking
                // flag.
                if (userapi.status == 403)
                {
                    return false;
                }
                else if (userapi.status == 990)
                {
                    internet = false;
                    if (!alertshown)
                    {
                        alertshown = true;
                        await DisplayAlert("Sysanix", alertweak, "OK");
                    }
                }
                else
                {
                    if (!alertshown)
                    {
                        alertshown = true;
                        await DisplayAlert("Sysanix", alerterror, "OK");
                    }
                }
                // For 990 and other errors, the cached user is used and the refresh continues.
                return true;
            }
        }

        // get the list of RFID cards the user has used
        public async Task<bool> CheckRFID()
        {
            System.Console.WriteLine("status: CheckRFID");

            /* if no internet, try to carry on regardless */
            if (internet == false)
            {
                System.Console.WriteLine("CheckRFID: No internet");
                rfidchecked = true;
                if (!alertshown)
                {
                    alertshown = true;
                    await DisplayAlert("Sysanix", alertinternet, "OK");
                }
                return true;
            }

            GetRFIDsAPI rfidapi = new GetRFIDsAPI(timeout);
            await rfidapi.GetRFIDs();

            // Marked as checked before the status is examined, so any response, including an
            // error, stops the Android timer from firing ExitTimeout.
            rfidchecked = true;
            if (rfidapi.status == 200)
            {
                return true;
            }
            else if (rfidapi.status == 403)
            {
                return false;
            }
            else if (rfidapi.status == 990) {
                internet = false;
                if (!alertshown)
                {
                    alertshown = true;
                    await DisplayAlert("Sysanix", alertweak, "OK");
                }
            }
            else
            {
                if (!alertshown)
                {
                    alertshown = true;
                    await DisplayAlert("Sysanix", alerterror, "OK");
                }
            }
            // Only 403 stops the chain. A weak connection or another error lets it continue.
            return true;
        }

        // if there is an existing charge in progress, retrieve chaarge status
        public async Task CheckChargeInProgress()
        {
            System.Console.WriteLine("status: CheckChargeInProgress");

            // Offline, the active charge cannot be confirmed, so the stored station is dropped and
            // the scan page is opened.
            if (internet == false)
            {
                if (!alertshown)
                {
                    alertshown = true;
                    await DisplayAlert("Sysanix", alertinternet, "OK");
                }
                ExitRemoveStation();
                return;
            }

            // Uses the serial number of the station already held in App._currentstation rather
            // than asking the server which charger is current.
            ChargerStatusAPI chargestatus = new ChargerStatusAPI(App._currentstation.sSerialNo, timeout);
            await chargestatus.ChargeStatus();
            if (chargestatus.status == 200)
            {
                App.Current.SetChargeStatus(chargestatus.progress);
            }
            else
            {
                // A 403 returns without navigating. Any other failure shows an alert and then
                // still opens the charge page with the previously stored charge status.
                if (chargestatus.status == 403)
                {
                    return;
                }
                else if (chargestatus.status == 990) {
                    internet = false;
                    if (!alertshown)
                    {
                        alertshown = true;
                        await DisplayAlert("Sysanix", alertweak, "OK");
                    }
                }
                else
                {
                    if (!alertshown)
                    {
                        alertshown = true;
                        await DisplayAlert("Sysanix", alerterror, "OK");
                    }
                }
            }
            App.Current.SetCheckingAppStatus(false);
            AppShell.Current.goToChargePage();
        }

        // is there an active charge even though there is no charge in progress?
        public async Task<string> CheckChargeAvailable()
        {
            System.Console.WriteLine("status: CheckChargeAvailable");

            if (internet == false)
            {
                ExitStatusPage("internet");
                return null;
            }

            ChargerCurrentAPI currentcharger = new ChargerCurrentAPI(timeout);
            await currentcharger.CurrentCharger();
            // Success yields the serial number of the user's station for the next two checks.
            if (currentcharger.status == 200)
            {
                return currentcharger.userstation.stationSerial;
            }
            else if (currentcharger.status == 403)
            {
                return null;
            }
            else if (currentcharger.status == 404)
            {
                ExitRemoveStation();
                return null;
            }
            else if (currentcharger.status == 990) {
                ExitStatusPage("weak");
                return null;
            }
            else
            {
                ExitStatusPage("error");
                return null;
            }
            
        }

        public async Task<bool> CheckChargerStatus(string serialno)
        {
            System.Console.WriteLine("status: CheckChargerStatus");

            if (internet == false)
            {
                ExitStatusPage("internet");
                return false;
            }
            ChargerStatusAPI chargerapi = new ChargerStatusAPI(serialno, timeout);
            await chargerapi.ChargeStatus();
            if (chargerapi.status == 200)
            {
                App.Current.SetChargeStatus(chargerapi.progress);
                // If the charge reported by the charger uses the QR code stored in the app, that
                // stored code is cleared.
                if (chargerapi.progress.qrCode == App._qrcode
                    ) {
                    App.Current.SetQRcode(null);
                }

                // Only "InProgress" and a "Complete" charge with zero total charging seconds
                // return true and continue to CheckCurrentStation. Every other status, including
                // unrecognised ones, removes the station.
                switch (chargerapi.progress.status)
                {
                    case "InProgress":
                        return true;
                    case "Disconnected":
                    case "Failed":
                    case "None":
                        ExitRemoveStation();
                        return false;
                    case "Complete":
                        if (chargerapi.progress.chargingTimeTotalSeconds == 0)
                        {
                            return true;
                        }
                        ExitRemoveStation();
                        return false;
                    default:
                        ExitRemoveStation();
                        return false;
                }
            }
            else if (chargerapi.status == 403)
            {
                return false;
            }
            else if (chargerapi.status == 990)
            {
                ExitStatusPage("weak");
                return false;
            }
            else
            {
                ExitStatusPage("error");
                return false;
            }
        }

        // find the station that matches the station sereial number
        public async Task CheckCurrentStation(string serialno)
        {
            System.Console.WriteLine("status: CheckCurrentStation");

            // ExitTimeout sets internet to false, so this branch also catches a refresh that has
            // already timed out.
            if (internet == false)
            {
                ExitStatusPage("internet");
                return;
            }

            SysanixStationSerialAPI stationrequest = new SysanixStationSerialAPI(serialno, timeout);
            await stationrequest.SubmitSerialNo();
            if (stationrequest.status == 200)
            {
                // The station is stored before ExitSetStation marks the charge active and opens
                // the charge page.
                App.Current.SetCurrentStation(stationrequest.station);
                ExitSetStation();
                return;
            }
            else if (stationrequest.status == 403)
            {
                return;
            }
            else if (stationrequest.status == 990) {
                ExitStatusPage("weak");
            }
            else
            {
                ExitStatusPage("error");
            }
        }

        // repsonse to being unable to resume a charge from a status check
        public async Task ExitStatusPage(string alerttype = "weak")
        {
            System.Console.WriteLine("status: ExitStatusPage");

            // "nouser" always alerts, even if an earlier alert was shown, and then logs out
            // instead of opening the scan page.
            if (alerttype == "nouser") {
                this.spinnerlabel.IsVisible = false;
                this.ai.IsVisible = false;
                alertshown = true;
                await DisplayAlert("Sysanix", alertuser, "OK");
                App.Current.SysanixLogout(true);
                return;
            }

            // "internet" and "weak" pick their own messages. Any other value, such as "error",
            // gets the generic error alert.
            if (!alertshown)
            {
                alertshown = true;
                if (alerttype == "internet")
                {
                    await DisplayAlert("Sysanix", alertinternet, "OK");
                } else if (alerttype == "weak")
                {
                    await DisplayAlert("Sysanix", alertweak, "OK");
                }
                else
                {
                    await DisplayAlert("Sysanix", alerterror, "OK");
                }
            }
            // Every type except "nouser" ends here, after the alert has been dismissed.
            ExitRemoveStation();
        }

        // enter the charge page, after a station has been successfully calculated
        public void ExitSetStation()
        {
            System.Console.WriteLine("status: ExitSetStation");
            // The checking flag is cleared before navigating so the next "appawake" can start a
            // new refresh.
            App.Current.SetCheckingAppStatus(false);
            // The scanned QR code is cleared and the charge marked active, so the next refresh
            // takes the CheckChargeInProgress path.
            App.Current.SetQRcode(null);
            App.Current.SetChargeActive(true);
            AppShell.Current.goToChargePage();
            return;
        }

        // delete an unsuccessful station details and enter the scan page
        public void ExitRemoveStation()
        {
            // After ExitTimeout has already opened the scan page, a late check result must not
            // clear the flag, delete the station or navigate a second time.
            if (androidtimeout == true)
            {
                return;
            }
            System.Console.WriteLine("status: ExitRemoveStation");
            App.Current.SetCheckingAppStatus(false);
            App.Current.DeleteCurrentStation();
            AppShell.Current.goToScanPage();
        }

        // bail on user interaction if it is taking too long - Android bug causing ActivityIndicator timeout accumulation
        public async void ExitTimeout()
        {
            System.Console.WriteLine("status: ExitTimeout");
            App.Current.SetCheckingAppStatus(false);
            // Forcing internet to false sends any checks still running down their offline
            // branches, so they finish quickly.
            internet         = false;
            androidtimeout   = true;
            if (!alertshown)
            {
                alertshown = true;
                await DisplayAlert("Sysanix", alertweak, "OK");
            }
            // The current station is kept if a subscription is requested or background activity is
            // in progress. Otherwise it is deleted.
            if (!App._subscriptionrequested &&
                !App._backgroundactive
                )
            {
                App.Current.DeleteCurrentStation();
            }
            AppShell.Current.goToScanPage();
        }

    }
}
