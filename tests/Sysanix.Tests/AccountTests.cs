/*
 * Drives the app's account flows end to end. Each test makes users on the in-process server,
 * either over its HTTP API through AppRun or by editing its lists directly. It then starts the app
 * with AppRun, types into named fields, presses buttons, and checks the alert text, the page shown
 * and what the server now holds. The server is one static instance shared by every test, so each
 * test signs up its own email, and users, tokens and charges made by one test are still there for
 * the next. A new AppRun given an earlier run's devicedir is a restart on the same phone: the
 * app's statics are reset but its saved storage is kept, which is how the restart tests reach a
 * saved login.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Sysanix.Views;
using Xamarin.Forms;
using Xunit;

namespace Sysanix.Tests
{
    public class AccountTests
    {
        static void ForgetTokens(string email)
        {
            // Collects the keys of every token the server maps to a user with this email before
            // removing them. After that, a token the app saved is unknown to the server, and its
            // authorized calls get 401 until the app logs in again.
            foreach (string token in AppRun.server.Tokens.Where(t => t.Value.email == email).Select(t => t.Key).ToList()) AppRun.server.Tokens.Remove(token);
        }

        static void TapSpan(AppRun run, string text)
        {
            // Finds the span by its exact text; First throws when no span matches, which fails the
            // test.
            Span span = run.page.Descendants().OfType<Span>().First(s => s.Text == text);
            // A span sits in a FormattedString inside a Label, so Parent.Parent is taken as the
            // label, the view the tap is sent from; only the span's first tap recognizer fires.
            span.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped((View)span.Parent.Parent);
        }

        static void FillSignup(AppRun run, string email, string password2)
        {
            // Fills each signup field with valid values, so a test can clear or change one field
            // to reach a single check. The password is always secret1, so any other password2
            // makes the confirmation differ.
            run.Type("unamefirst", "Ada");
            run.Type("unamelast", "Volt");
            run.Type("uemail", email);
            run.Type("upassword", "secret1");
            run.Type("upassword2", password2);
            run.Type("uaddress1", "1 Main St");
            run.Type("ucity", "Springfield");
            // The state is chosen on the picker rather than typed; the server stores it as the
            // user's state, which the signup test reads back as "IL".
            run.Find<Picker>("statepicker").SelectedItem = "IL";
            run.Type("uzip", "62701");
            run.Type("uphone", "5551234567");
        }

        static void TypeLogin(AppRun run, string email, string password)
        {
            run.Type("email", email);
            run.Type("upassword", password);
        }

        // no saved login shows the login page; a second start with the saved token goes straight into the app
        [Fact]
        public void LaunchShowsLoginThenSavedLoginGoesStraightIn()
        {
            AppRun first = AppRun.LoggedIn("launch@example.com");

            // Same devicedir, so this start reads the first run's saved login; the app passes
            // through the status page before it settles on the scan page.
            AppRun second = new AppRun(first.devicedir);
            second.Shows<StatusPage>();
            second.Shows<ScanPage>();
            Assert.Empty(second.alerts);
        }

        // the Sign Up link, the policy links open the browser, a complete form makes the user and returns to login
        [Fact]
        public void SignUpMakesTheUser()
        {
            AppRun run = new AppRun();
            run.Shows<LoginPage>();
            run.Tap(run.Label("Sign Up"));
            run.Shows<SignupPage>();

            // The host reports opening a browser by writing to the console, so console output is
            // captured around the two taps and restored before the asserts.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            TapSpan(run, "Privacy Policy");
            TapSpan(run, "Terms of Service");
            Console.SetOut(console);
            Assert.Contains("Browser opens https://service.example/#/privacy", output.ToString());
            Assert.Contains("Browser opens https://service.example/#/terms", output.ToString());

            FillSignup(run, "Signup@Example.com", "secret1");
            run.Find<CheckBox>("agreement").IsChecked = true;
            // Press clicks the button and returns the next unread alert, waiting up to fifteen
            // seconds for it.
            Assert.Equal("Congratulations! Use your new username and password to log in.", run.Press("signupbutton"));
            run.Shows<LoginPage>();
            Assert.Equal("Ada", AppRun.ServerUser("signup@example.com").namefirst);
            Assert.Equal("IL", AppRun.ServerUser("signup@example.com").state);
        }

        // a missing field, no agreement, passwords that differ, an email already used
        [Fact]
        public void SignUpMistakesAreAlerted()
        {
            // Made first, so once every local check passes the signup reaches the server with an
            // email already in use, which /newuser answers with 409.
            AppRun.NewUser("taken@example.com");
            AppRun run = new AppRun();
            run.Shows<LoginPage>();
            run.Tap(run.Label("Sign Up"));
            run.Shows<SignupPage>();

            // The confirmation is secret2 and the city is then cleared, so the first press stops
            // on the empty field; each later step fixes one mistake to reach the next check.
            FillSignup(run, "taken@example.com", "secret2");
            run.Type("ucity", "");
            run.Find<CheckBox>("agreement").IsChecked = true;
            Assert.Equal("All fields are required", run.Press("signupbutton"));
            run.Type("ucity", "Springfield");
            // An unchecked agreement gives the same alert as an empty field.
            run.Find<CheckBox>("agreement").IsChecked = false;
            Assert.Equal("All fields are required", run.Press("signupbutton"));
            run.Find<CheckBox>("agreement").IsChecked = true;
            Assert.Equal("Passwords must match", run.Press("signupbutton"));
            run.Type("upassword2", "secret1");
            // With all local checks passed, the request goes out and the server's 409 becomes the
            // signup failure alert.
            Assert.Equal("Oops! Signup failed. Please try again.", run.Press("signupbutton"));
            Assert.IsType<SignupPage>(run.page);
            Assert.Single(AppRun.server.Users, u => u.email == "taken@example.com");
        }

        // the right password opens the app's tabs, runs the status check and lands on the scan page
        [Fact]
        public void LogInOpensTheApp()
        {
            AppRun.NewUser("login@example.com");
            AppRun run = new AppRun();
            run.Shows<LoginPage>();
            // Mixed case again; the server lowercases the email on /login, and the app then holds
            // the lowercase address the server returns.
            TypeLogin(run, "Login@Example.com", "secret1");
            run.Click("LOG IN");
            run.Shows<StatusPage>();
            run.Shows<ScanPage>();
            Assert.IsType<AppShell>(App.Current.MainPage);
            Assert.Equal("login@example.com", App._sysanixuser.email);
            Assert.Contains(AppRun.server.Tokens.Values, u => u.email == "login@example.com");
            Assert.Empty(run.alerts);
        }

        // a wrong password or an empty field alerts and stays on the login page
        [Fact]
        public void LogInMistakesStayOnLogin()
        {
            AppRun.NewUser("wrongpw@example.com");
            AppRun run = new AppRun();
            run.Shows<LoginPage>();
            TypeLogin(run, "wrongpw@example.com", "secret9");
            // The server answers the wrong password with 401, which the app shows as the login
            // failure alert.
            Assert.Equal("Oops! Login failed. Please try again.", run.Press("loginbutton"));
            TypeLogin(run, "wrongpw@example.com", "");
            // An empty password is caught by the app itself, so no request is made and no token is
            // created.
            Assert.Equal("All fields are required", run.Press("loginbutton"));
            // Gives any navigation still pending half a second to happen, so the page check below
            // would catch a late move away from login.
            run.Settle(0.5);
            Assert.IsType<LoginPage>(run.page);
            Assert.DoesNotContain(AppRun.server.Tokens.Values, u => u.email == "wrongpw@example.com");
        }

        // the server forgets the token; the next call logs in again with the saved login
        [Fact]
        public void ForgottenTokenLogsInAgain()
        {
            AppRun first = AppRun.LoggedIn("relogin@example.com");
            // Only the tokens go and the password still works, so the restart's first call is
            // refused and the app logs in again with its saved login, which makes a new token.
            ForgetTokens("relogin@example.com");

            AppRun second = new AppRun(first.devicedir);
            second.Shows<StatusPage>();
            second.Shows<ScanPage>();
            Assert.Empty(second.alerts);
            Assert.Contains(AppRun.server.Tokens.Values, u => u.email == "relogin@example.com");
        }

        // when the saved login no longer works either, the app logs out to the login page, keeping no code that was still waiting
        [Fact]
        public void SavedLoginThatFailsLogsOut()
        {
            // CardOnFile puts a payment method the server knows on the user and marks the card on
            // file.
            AppRun first = AppRun.LoggedIn("expired@example.com", AppRun.CardOnFile);
            // With the network off, the code entered below cannot be sent and is left waiting. The
            // next AppRun's constructor turns the network back on, since it sets SYSANIX_NETWORK
            // from its own network argument.
            AppRun.Network(false);
            first.EnterCode("70");
            first.Shows<ScanComplete>();
            // With the tokens forgotten and the password changed, the saved login has no way to
            // work: the token is refused, and logging in again with the saved password gets 401.
            ForgetTokens("expired@example.com");
            AppRun.ServerUser("expired@example.com").password = "changed1";

            AppRun second = new AppRun(first.devicedir);
            second.Shows<LoginPage>();
            second.Settle(0.5);
            Assert.IsType<LoginPage>(second.page);
            Assert.Equal("Unable to restore user settings. Please log in and try again.", second.alerts.Single());
            Assert.DoesNotContain(AppRun.server.Tokens.Values, u => u.email == "expired@example.com");
            // The code left waiting from the offline entry must be gone after the logout rather
            // than kept for whoever logs in next.
            Assert.Null(Xamarin.Essentials.Preferences.Get("qrcode", null));
        }

        // SEND mails a reset token; RESET with it sets the new password, which then logs in
        [Fact]
        public void LostPasswordResetsIt()
        {
            AppRun.NewUser("lost@example.com");
            AppRun run = new AppRun();
            run.Shows<LoginPage>();
            run.Tap(run.Label("Lost Password?"));
            run.Shows<LostPassword>();
            run.Type("email", "Lost@Example.com");
            // The server lowercases the email to find the user and gives that user a new six-digit
            // reset token, from 100000 to 999999.
            Assert.Equal("Success! Please check your email for instructions.", run.Press("sendbutton"));
            run.Shows<LoginPage>();

            run.Tap(run.Label("Lost Password?"));
            run.Shows<LostPassword>();
            // The token is read straight from the server's user, as a mail reader would. A
            // successful reset clears it, so it works only once.
            run.Type("token", AppRun.ServerUser("lost@example.com").resettoken);
            run.Type("upassword", "newsecret");
            run.Type("upassword2", "newsecret");
            Assert.Equal("Success! Tap OK to log in.", run.Press("resetbutton"));
            run.Shows<LoginPage>();
            TypeLogin(run, "lost@example.com", "newsecret");
            run.Click("LOG IN");
            run.Shows<ScanPage>();
        }

        // no email, empty fields, passwords that differ, a wrong token
        [Fact]
        public void LostPasswordMistakesAreAlerted()
        {
            AppRun.NewUser("lost2@example.com");
            AppRun run = new AppRun();
            run.Shows<LoginPage>();
            run.Tap(run.Label("Lost Password?"));
            run.Shows<LostPassword>();
            // With no email typed, SEND alerts before any request is made.
            Assert.Equal("Enter your email address", run.Press("sendbutton"));
            run.Type("upassword", "newsecret");
            // Only a new password is typed; the token and confirmation are empty, so RESET stops
            // on required fields.
            Assert.Equal("All fields are required", run.Press("resetbutton"));
            // This user never asked for a reset, and tokens are drawn from 100000 to 999999, so
            // "000000" matches no user's token; the server answers 400, which the app shows as the
            // retry alert.
            run.Type("token", "000000");
            run.Type("upassword2", "other");
            Assert.Equal("Passwords must match", run.Press("resetbutton"));
            run.Type("upassword2", "newsecret");
            Assert.Equal("Oops! Please try again.", run.Press("resetbutton"));
            Assert.IsType<LostPassword>(run.page);
            Assert.Equal("secret1", AppRun.ServerUser("lost2@example.com").password);
        }

        // the status check refreshes the RFIDs (the user only after an hour) and resumes a charge in progress
        [Fact]
        public void StatusCheckRefreshesAndResumesCharge()
        {
            AppRun first = AppRun.LoggedIn("status@example.com");
            // The server's copy of the user is changed after login: a new first name, a card on
            // file and an RFID.
            SysanixApi.User user = AppRun.ServerUser("status@example.com");
            user.namefirst = "Grace";
            user.iscardonfile = true;
            user.paymentmethod = "pm_status";
            AppRun.server.Rfids.Add(new SysanixApi.Rfid { user = user, id = "status-rfid", rawrfid = "0987654321", itemStatus = "ENABLED" });
            App.Current.SendResume();
            first.Shows<StatusPage>();
            first.Shows<ScanPage>();
            // Checked right after the first login, so the stale name and the new RFID tell the two
            // refresh rules apart.
            Assert.Equal("Ada", App._sysanixuser.namefirst);
            Assert.Equal("0987654321", App._rfidlist.Single().rawrfid);

            // The user's own bearer token is taken from the server so the charge starts as this
            // user but outside the app; /chargestart needs the card on file set above and a free
            // SX-0070.
            string token = AppRun.server.Tokens.First(t => t.Value == user).Key;
            HttpRequestMessage start = new HttpRequestMessage(HttpMethod.Post, AppRun.server.Url + "/api/chargestart/SX-0070");
            start.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            Assert.True(new HttpClient().Send(start).IsSuccessStatusCode);

            try
            {
                // A restart on the same phone: the status check finds the charge in progress and
                // opens the charge page, and this time the app holds the new name "Grace".
                AppRun second = new AppRun(first.devicedir);
                second.Shows<ChargePage>();
                Assert.Equal("Grace", App._sysanixuser.namefirst);
                // The address comes from SX-0070's entry in the server's stations.json.
                Assert.StartsWith("100 Main Street", second.Find<Label>("displayaddress").Text);
                Assert.Empty(second.alerts);
            }
            finally { AppRun.server.EndCharge("SX-0070", "Complete"); }
        }

        // the status check without a connection: the alert then the scan page; with no user stored, logout to the login page
        [Fact]
        public void StatusCheckWithoutConnection()
        {
            AppRun first = AppRun.LoggedIn("offline@example.com");
            // The restart has no network: the status check alerts, then still lands on the scan
            // page using the user saved on the device.
            AppRun second = new AppRun(first.devicedir, network: false);
            Assert.Equal("You are not connected to the Internet. Some functionality may not be available.", second.Alert());
            second.Shows<ScanPage>();

            // With the saved user removed as well, the next offline start has nothing to restore
            // and logs out to the login page.
            Xamarin.Essentials.Preferences.Remove("sysanixuser");
            AppRun third = new AppRun(first.devicedir, network: false);
            Assert.Equal("Unable to restore user settings. Please log in and try again.", third.Alert());
            third.Shows<LoginPage>();
        }

        // sleep shows the status tab; resume runs the status check again; a second check within six seconds of the first is not cut short by the first one's timer
        [Fact]
        public void SleepShowsStatusResumeChecksAgain()
        {
            AppRun run = AppRun.LoggedIn("sleep@example.com");
            // Sleep switches the app to the status tab; the Settle that follows checks it is still
            // there a second later and was not a passing page.
            App.Current.SendSleep();
            run.Shows<StatusPage>();
            run.Settle(1);
            Assert.IsType<StatusPage>(run.page);
            App.Current.SendResume();
            run.Shows<ScanPage>();
            Assert.Empty(run.alerts);

            // Every request is now held four seconds. If the first check started at 0 s, the
            // second starts a little after 3 s and its first request is served after 7 s, so the
            // first check's six-second timer runs out during it; the second check must still reach
            // the scan page without alerts.
            run.Settle(3);
            // The delay stays on the server until the next AppRun, whose constructor sets it back
            // to zero.
            AppRun.server.Delay = TimeSpan.FromSeconds(4);
            App.Current.SendResume();
            run.Shows<StatusPage>();
            run.Shows<ScanPage>();
            Assert.Empty(run.alerts);
        }
    }
}
