using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Sysanix.Models;
using Sysanix.Views;

namespace Sysanix
{
    public partial class App : Application
    {
        #region Public Variables
        /// <summary>
        /// Starts true and ProcessLaunchAsync clears it on both branches once the first page has
        /// been picked.
        /// </summary>
        public static bool _applaunch { get; set; } = true;
        public static bool _appsleep { get; set; }
        public static bool _betamode { get; set; }
        public static SysanixStationAPI _stationrequest { get; set; }

        // for ios
        public static bool _loggedin { get; set; } = false;

        public static SysanixUser _sysanixuser { get; set; }
        public static DateTime _userrefreshed { get; set; }
        public static List<RFIDObject> _rfidlist { get; set; }

        public static string _qrcode { get; set; }

        public static bool _chargeactive { get; set; }
        public static ChargerStatus _chargestatus { get; set; }
        public static SysanixStation _currentstation { get; set; }

        public static bool _checkingappstatus { get; set; }
        public static bool _backgroundactive { get; set; }
        public static bool _scancompleteactive { get; set; }

        public static bool _subscriptionrequested { get; set; }
        #endregion

        /// <summary>
        /// The constructor does not await ProcessLaunchAsync, so it returns before the token is
        /// read and MainPage is set when that read finishes.
        /// </summary>
        public App()
        {
            InitializeComponent();

            // Initialize runs before ProcessLaunchAsync picks the first page, so later pages can
            // schedule notifications.
            DependencyService.Get<INotificationManager>().Initialize();

            ProcessLaunchAsync();
        }

        // restore local login data, and if available quickly log the user in
        // so that splash screen has a brief appearance
        // the ios simulator reads from preferences, all others from secure storage
        async Task ProcessLaunchAsync()
        {
            string tokendata = "";
            if ((DeviceInfo.DeviceType == DeviceType.Virtual) &&
                (DeviceInfo.Platform == DevicePlatform.iOS))
            {
                tokendata = Preferences.Get("sysanix_token", null); 
            }
            else
            {
                tokendata = await SecureStorage.GetAsync("sysanix_token");
            }

            // Only checks that a token is stored, not that it is still valid, so an expired token
            // still opens the shell.
            if (string.IsNullOrEmpty(tokendata))
            {
                _applaunch = false;
                ShowLoginPage();
            } else {
                _applaunch = false;
                ShowShellPage();
            }
        }

        public void ShowLoginPage()
        {
            _loggedin = false;
            MainPage = new NavigationPage(new LoginPage());
        }

        public void ShowShellPage()
        {
            _loggedin = true;
            MainPage = new AppShell();
        }

        // delete all login data and tokens
        // go back to login screen
        public void SysanixLogout(bool useapi = true)
        {
            // Resets every static field to its starting value; MinValue marks the user as never
            // refreshed.
            _betamode = false;
            _checkingappstatus = false;
            _backgroundactive = false;
            _scancompleteactive = false;
            _subscriptionrequested = false;
            _stationrequest = null;

            _loggedin = false;
            _userrefreshed = DateTime.MinValue;
            _sysanixuser = null;
            _rfidlist = null;

            _qrcode = "";
            _chargeactive = false;
            _chargestatus = null;
            _currentstation = null;

            // These keys match the ones written by SetBetaMode, SetUser, SetQRcode and
            // SetRFIDlist, plus the simulator token key.
            Preferences.Remove("betamode");
            Preferences.Remove("sysanixuser");
            Preferences.Remove("qrcode");
            Preferences.Remove("sysanix_token");
            Preferences.Remove("rfidlist");

            // This clears sysanix_token and sysanix_login on devices, so a later Relogin on a
            // device finds no login and logs out again.
            SecureStorage.RemoveAll();

            // call api to delete all tokens
            if (useapi == true)
            {
                // The server call runs after local data is already gone; SubmitLogout is not
                // awaited and its result is ignored.
                SysanixLogoutToken logoutrequest = new SysanixLogoutToken();
                logoutrequest.SubmitLogout();
            }

            // go to login page
            ShowLoginPage();
        }

        // performs a relogin
        // returns true means login was successful and renewed a new AccessToken
        // return false means refreshtoken is expired, user needs to log back in,
        // so delete logout information and return to login page
        public async Task<bool> Relogin()
        {
            // Reads the stored login object, not the token, and replays it through SubmitLogin.
            string tokendata = null;
            if ((DeviceInfo.DeviceType == DeviceType.Virtual) &&
                (DeviceInfo.Platform == DevicePlatform.iOS))
            {
                tokendata = Preferences.Get("sysanix_login", null);
            } else
            {
                tokendata = await SecureStorage.GetAsync("sysanix_login");
            }

            if (string.IsNullOrEmpty(tokendata))
            {
                // Logout runs before the message, so subscribers already see cleared state and the
                // login page.
                SysanixLogout();

                // logout -> but no such user
                MessagingCenter.Send(this, "applogout");

                return false; 
            }
            
            SysanixLogin loginrequest = new SysanixLogin(JsonConvert.DeserializeObject<LoginObject>(tokendata));
            int responsecode = await loginrequest.SubmitLogin();
            
            // Any code other than 200 counts as a failed login and logs the user out.
            if (responsecode != 200)
            {
                SysanixLogout();

                // logout -> but request error
                MessagingCenter.Send(this, "applogout");

                return false;
            }
            
            Console.WriteLine("Relogin successful");
            return true;
        }

        // return true for internet, false for no internet
        public bool CheckInternet()
        {
            NetworkAccess internetstatus = Connectivity.NetworkAccess;

            Console.WriteLine("CheckInternet: " + internetstatus.ToString());

            // Only full Internet counts; None, Local, ConstrainedInternet and Unknown all return
            // false.
            if (internetstatus != NetworkAccess.Internet)
            {
                return false;       // no internet
            }
            return true;    // internet available
        }

        #region ChangeData

        // set betamode : true or false
        // stores setting in local device storage, to be restored
        public void SetBetaMode(bool status)
        {
            _betamode = status;
            Preferences.Set("betamode", status);
        }

        /// <summary>
        /// Unlike SetBetaMode, these setters change only the in-memory value, which is lost on
        /// restart.
        /// </summary>
        public void SetCheckingAppStatus(bool status)
        {
            _checkingappstatus = status;
        }

        public void SetBackgroundActive(bool status)
        {
            _backgroundactive = status;
        }

        public void SetScanCompleteActive(bool status)
        {
            _scancompleteactive = status;
        }


        public void SetSubscriptionRequested(bool status)
        {
            _subscriptionrequested = status;
        }

        public void SetStationRequest(SysanixStationAPI request)
        {
            _stationrequest = request;
        }

        // restores stored stettings
        public void RestoreBetaMode()
        {
            // Falls back to false when nothing is stored.
            _betamode = Preferences.Get("betamode", false);
        }

        // set and store user data
        public void SetUser(SysanixUser newuser)
        {
            _sysanixuser = newuser;

            string jsonuser = JsonConvert.SerializeObject(_sysanixuser);
            Preferences.Set("sysanixuser", jsonuser);
        }

        public void SetUserRefreshed()
        {
            _userrefreshed = DateTime.Now;
        }

        public void SetRFIDlist(List<RFIDObject> newlist)
        {
            _rfidlist = newlist;
            string jsonrfids = JsonConvert.SerializeObject(_rfidlist);
            Preferences.Set("rfidlist", jsonrfids);
        }

        // save string
        public void SetQRcode(string barcode)
        {
            _qrcode = barcode;
            Preferences.Set("qrcode", barcode);
        }

        // save ChargerStatus object
        public void SetChargeStatus(ChargerStatus status)
        {
            _chargestatus = status;
        }

        public void SetCurrentStation(SysanixStation station)
        {
            _currentstation = station;
        }

        public void SetChargeActive(bool status)
        {
            _chargeactive = status;
        }

        // delete all current station items
        public void DeleteCurrentStation()
        {
            // Only the QR code is also cleared in Preferences; the other three are memory only.
            SetQRcode(null);
            SetChargeActive(false);
            SetChargeStatus(null);
            SetCurrentStation(null);
        }

        // checks if user information have been set
        // if not, attempts to restore values from device storage
        public void RestoreUser()
        {
            // A value already in memory wins over the stored copy.
            if (_sysanixuser == null)
            {
                string sysanixuser = Preferences.Get("sysanixuser", null);
                if (!string.IsNullOrEmpty(sysanixuser))
                {
                    // fix earler errors
                    if (sysanixuser.IndexOf("\"id\"") == -1)
                    {
                        Console.WriteLine("RestoreUser: adding id field");
                        sysanixuser = sysanixuser.Replace("}", ",\"id\":\"\"}");
                    }
                    _sysanixuser = JsonConvert.DeserializeObject<SysanixUser>(sysanixuser);
                }
            }
            if (_rfidlist == null)
            {
                string rfidlist = Preferences.Get("rfidlist", null);
                if (!string.IsNullOrEmpty(rfidlist))
                {
                    _rfidlist = JsonConvert.DeserializeObject<List<RFIDObject>>(rfidlist);
                }
            }

        }

        // restore value from local storage
        public void RestoreQRcode()
        {
            // A null or empty value counts as unset and is reloaded from storage.
            if (!string.IsNullOrEmpty(_qrcode)) { return; }

            // retrieve from storage
            _qrcode = Preferences.Get("qrcode", null);
        }

        public bool StationAvailable(SysanixStation station)
        {
            if (station.isAvailable == false)
            {
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Hides Application.Current with a typed cast, so it throws if the running application is
        /// not an App.
        /// </summary>
        public static App Current
        {
            get
            {
                return (App)Application.Current;
            }
        }

        protected override void OnStart()
        {
            Console.WriteLine("app start");
        }

        protected override void OnSleep()
        {
            Console.WriteLine("app sleep");
            // ChargePage reads this flag so it skips navigation while the app is in the
            // background.
            _appsleep = true;
            // handle when your app sleeps

            // if user has logged in (can only do on ios after login)
            if (_loggedin == true)
            {
                // go to status page so that screen for android is the home tab
                AppShell.Current.goToStatusPage();
            }

        }


        protected override void OnResume()
        {
            Console.WriteLine("app resume");
            _appsleep = false;
            // Handle when your app resumes

            // if user has logged in (can only do on ios after login)
            if (_loggedin == true)
            {
                // go to status page so that screen for android is the home tab
                AppShell.Current.goToStatusPage();

                // "appawake" is only sent when logged in, after the switch to the status page.
                MessagingCenter.Send(this, "appawake");
            }

        }

    }
}
