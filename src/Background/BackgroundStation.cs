/*
 * Retries the scanned QR code in the background and, once the station can be used, makes it
 * current and opens the charge page. The two empty classes only name MessagingCenter messages.
 * CheckStation reports its outcome by posting 'unavailable', 'subscriptionrequired' or
 * 'clearscancomplete', with itself as sender.
 */
using System;
using Sysanix.Models;
using Xamarin.Forms;

namespace Sysanix.Background
{
    // sent by ScanComplete: "Download", or "DownloadLarge" on a weak connection
    public class StartBackgroundStation
    {
    }

    // sent by the platform's background service: "CheckStation"
    public class TriggerBackgroundStation
    {
    }

    public class BackgroundStation
    {
        private int timeout = 5;

        // tries the entered station again, as ScanComplete does
        public async void CheckStation()
        {
            if (App.Current.CheckInternet() == false)
            {
                return;
            }

            SysanixStationAPI stationrequest = new SysanixStationAPI(App._qrcode, timeout);
            await stationrequest.SubmitQRcode();
            Console.WriteLine("BackgroundStation status: " + stationrequest.status.ToString());
            // A status of 990, or background checking switched off, ends the check with no message
            // and keeps the QR code for a later try.
            if ((stationrequest.status == 990) || (App._backgroundactive == false))
            {
                return;
            }

            if ((stationrequest.status != 200) || (App.Current.StationAvailable(stationrequest.station) == false))
            {
                MessagingCenter.Send(this, "unavailable");
                return;
            }

            if ((stationrequest.station.isSubscriptionRequired == true) && (App._sysanixuser.issubscribed == false))
            {
                App.Current.SetStationRequest(stationrequest);
                MessagingCenter.Send(this, "subscriptionrequired");
                return;
            }

            // The QR code is cleared before the station becomes current. Navigation is posted to
            // the main thread because this check can run from the platform's background timer.
            App.Current.SetQRcode(null);
            App.Current.SetCurrentStation(stationrequest.station);
            MessagingCenter.Send(this, "clearscancomplete");
            Device.BeginInvokeOnMainThread(() => { AppShell.Current.goToChargePage(); });
        }
    }
}
