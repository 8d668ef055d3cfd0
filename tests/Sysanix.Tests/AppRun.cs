using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Sysanix.Host;
using SysanixApi;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sysanix.Tests
{
    // Starts the app as the phone does (the host's start code) against the in-process servers, and does what a finger does.
    public class AppRun
    {
        /// <summary>
        /// one server for the whole assembly, on a port the OS picks; tests share its users,
        /// charges and stations, so each test signs up its own email and ends any charge it starts.
        /// </summary>
        public static readonly SysanixServer server = SysanixServer.Start("http://127.0.0.1:0");
        static readonly HttpClient http = new HttpClient();

        public readonly List<string> alerts = new List<string>();
        public bool answer;     // the answer to a two-button alert: false is the closing button
        public Page page;       // the page the phone shows
        int read;               // the alerts the test has read
        public readonly string devicedir;

        // a new start of the app, on a new phone unless devicedir names the old one's storage
        public AppRun(string devicedir = null, bool network = true)
        {
            this.devicedir = devicedir ?? Directory.CreateTempSubdirectory("sysanix-device").FullName;
            // environment variables are process-wide, so each new run overwrites the last run's
            // settings; this is why tests never run in parallel.
            Environment.SetEnvironmentVariable("SYSANIX_DEVICE_DIR", this.devicedir);
            // null removes the variable, so a networked run leaves no SYSANIX_NETWORK set at all.
            Environment.SetEnvironmentVariable("SYSANIX_NETWORK", network ? null : "none");
            Environment.SetEnvironmentVariable("SYSANIX_API_URL", server.Url + "/api/");
            Environment.SetEnvironmentVariable("SYSANIX_STRIPE_URL", server.Url);
            Environment.SetEnvironmentVariable("SYSANIX_STRIPE_KEY", "pk_test_sysanix");
            // the server outlives each test; a paid billing or a delay set by an earlier test is
            // undone here.
            server.Billing.Paid = false;
            server.Delay = TimeSpan.Zero;
            // must come before Phone.Start, so the app starts from its first-set static state and
            // not from the last run's.
            NewProcess();

            Sysanix.Host.Phone.Start();
            Forms.PageAppearing += shown => page = shown;
            // alerts are kept in the order shown; answer is read when each alert comes, so set it
            // before the click that brings one.
            Sysanix.Host.Phone.AnswerAlert = alert => { alerts.Add(alert.Message); return answer; };
        }

        // a new process starts with the app's static state as first set
        static void NewProcess()
        {
            foreach (PropertyInfo property in typeof(App).GetProperties(BindingFlags.Static | BindingFlags.Public).Where(p => p.CanWrite))
            {
                // only public writable static properties: value types go to their default (0,
                // false), the rest to null.
                property.SetValue(null, property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null);
            }
            // after the loop, which has just set it to false; a fresh launch has it true.
            App._applaunch = true;
            // the private cached token is cleared, so a new run is not logged in by the last run's
            // token.
            typeof(SysanixAPI.SwaggerService).GetField("token", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        /// <summary>
        /// takes effect in the running app, mid-test.
        /// </summary>
        public static void Network(bool on) => Environment.SetEnvironmentVariable("SYSANIX_NETWORK", on ? null : "none");

        // runs the main loop until the condition holds
        public void Until(Func<bool> condition, int seconds = 15)
        {
            // Forms.Run returns false on timeout; the message names the page and alerts to show
            // where it stuck.
            Assert.True(Forms.Run(condition, TimeSpan.FromSeconds(seconds)), "timed out; page " + page?.GetType().Name + ", alerts: " + string.Join(" | ", alerts));
        }

        public T Shows<T>(int seconds = 15) where T : Page
        {
            Until(() => page is T, seconds);
            return (T)page;
        }

        // the next alert the test has not read (some come before the click that brings them returns)
        public string Alert(int seconds = 15)
        {
            Until(() => alerts.Count > read, seconds);
            // read advances only here, so each alert is returned once, in order.
            return alerts[read++];
        }

        /// <summary>
        /// a null condition never ends the loop early: it runs the full time.
        /// </summary>
        public void Settle(double seconds) => Forms.Run(null, TimeSpan.FromSeconds(seconds));

        public T Find<T>(string name) => (T)page.FindByName(name);

        public void Type(string name, string text) => Find<InputView>(name).Text = text;

        /// <summary>
        /// only a visible button with exactly this text; First throws if there is none.
        /// </summary>
        public void Click(string text) => page.Descendants().OfType<Button>().First(b => b.Text == text && b.IsVisible).SendClicked();

        // clicks the button of that name and returns the alert it brings
        public string Press(string name)
        {
            Find<Button>(name).SendClicked();
            return Alert();
        }

        public Label Label(string text) => page.Descendants().OfType<Label>().First(l => l.Text == text);

        public void EnterCode(string code)
        {
            // the handler stays set: every later prompt, as from a plain Click("ENTER CODE"),
            // answers this code until EnterCode is called again.
            Sysanix.Host.Phone.AnswerPrompt = prompt => code;
            Click("ENTER CODE");
        }

        public void Tap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);

        public static void NewUser(string email, string password = "secret1")
        {
            // email and password go into the JSON unescaped, so they must hold no quote or
            // backslash.
            string body = "{\"uemail\":\"" + email + "\",\"upassword\":\"" + password + "\",\"unamefirst\":\"Ada\",\"unamelast\":\"Volt\",\"uaddress1\":\"1 Main St\",\"ucity\":\"Springfield\",\"ustate\":\"IL\",\"uzip\":\"62701\",\"uphone\":\"5551234567\"}";
            HttpResponseMessage response = http.PostAsync(server.Url + "/api/newuser", new StringContent(body, Encoding.UTF8, "application/json")).Result;
            Assert.True(response.IsSuccessStatusCode);
        }

        public static User ServerUser(string email) => server.Users.Find(u => u.email == email);

        // a card on file, made by the server's Stripe stand-in
        public static void CardOnFile(User user)
        {
            // the method's name is "pm_" and the user's id (id 7 gives "pm_7"), stored on the user
            // and registered with the server at once.
            server.PaymentMethods.Add(user.paymentmethod = "pm_" + user.id);
            user.iscardonfile = true;
        }

        // a user who has signed up, is set up on the server, and logs in on the login page
        public static AppRun LogIn(string email, Action<User> setup = null)
        {
            NewUser(email);
            // runs after signup and before the app starts, so the app's first requests see the
            // setup.
            setup?.Invoke(ServerUser(email));
            AppRun run = new AppRun();
            run.Shows<Sysanix.Views.LoginPage>();
            run.Type("email", email);
            run.Type("upassword", "secret1");
            // returns right after the click; the caller waits for the page, which is ChargePage
            // when setup left a charge active.
            run.Click("LOG IN");
            return run;
        }

        public static AppRun LoggedIn(string email, Action<User> setup = null)
        {
            AppRun run = LogIn(email, setup);
            run.Shows<Sysanix.Views.ScanPage>();
            return run;
        }
    }
}
