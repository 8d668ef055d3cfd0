/*
 * Covers the history, profile, funds, profile and password windows, subscription, RFID, logout,
 * help, issue reporting and navigation-bar tabs against the shared AppRun.server. Test data is
 * seeded through the LoggedIn or LogIn callback before the app loads. Charged adds past
 * transactions of 90 minutes each at the first station, so durations and totals can be worked out
 * from the days and amounts passed in. Nav presses floating-bar buttons; Totals reads the summary
 * values. Tests that start a charge end it in a finally block, so station SX-0070 stays free for
 * other tests.
 */
using System;
using System.Linq;
using Sysanix.Controls;
using Sysanix.Views;
using SysanixApi;
using Xamarin.Forms;
using Xunit;

namespace Sysanix.Tests
{
    public class ProfileTests
    {
        /// <summary>
        /// Shorthand for the server shared by all tests.
        /// </summary>
        static SysanixServer server => AppRun.server;

        /// <summary>
        /// The transaction ends daysago days before now and starts 90 minutes earlier; that shows
        /// as "1:30" and, in the hour totals, as "1 hrs".
        /// </summary>
        static void Charged(User user, int daysago, double kwh, double amount)
        {
            DateTime end = DateTime.UtcNow.AddDays(-daysago);
            server.Transactions.Add(new Transaction { user = user, station = server.Stations[0], connect = end.AddMinutes(-90), disconnect = end, tkWh = kwh, tAmount = amount });
        }

        /// <summary>
        /// The charge button is a plain tappable view; every other bar button is a Frame whose
        /// first ImageButton gets a click.
        /// </summary>
        static void Nav(AppRun run, string button)
        {
            FloatingNav nav = run.Find<FloatingNav>("floatingnav");
            if (button == "charge") run.Tap((View)nav.FindByName("charge"));
            else ((Frame)nav.FindByName(button)).Descendants().OfType<ImageButton>().First().SendClicked();
        }

        static string Text(AppRun run, string name) => run.Find<Label>(name).Text;

        /// <summary>
        /// Takes the labels at even positions, 0, 2 and 4, which the tests compare with the kWh,
        /// hours and amount values.
        /// </summary>
        static string[] Totals(AppRun run) => run.Find<FlexLayout>("chargesummarydetails").Descendants().OfType<Label>().Where((l, i) => i % 2 == 0).Select(l => l.Text).ToArray();

        // the history tab shows the 30 days' totals and the transactions; tapping one shows its detail; offline: the alert
        [Fact]
        public void HistoryShowsSummaryTransactionsAndDetail()
        {
            // Only the 2-day-old transaction falls in the 30-day summary: 12.34 kWh shows as "12.3
            // kWh", 90 minutes as "1 hrs", plus $3.09; the list shows both transactions.
            AppRun run = AppRun.LoggedIn("history@example.com", u => { Charged(u, 2, 12.34, 3.09); Charged(u, 40, 20, 5); });
            Nav(run, "history");
            run.Shows<ChargingActivity>();
            CollectionView list = run.Find<CollectionView>("history");
            run.Until(() => list.ItemViews.Count == 2);
            Assert.Equal(new[] { "12.3 kWh", "1 hrs", "$3.09" }, new[] { Text(run, "summarykwh"), Text(run, "summaryhours"), Text(run, "summaryamount") });
            Label[] first = list.ItemViews[0].Descendants().OfType<Label>().ToArray();
            // The row's first label is left out here and is matched against the detail page below.
            Assert.Equal(new[] { "12.3 kWh", "1:30", "$3.09" }, first.Skip(1).Select(l => l.Text));

            run.Tap((View)list.ItemViews[0]);
            DetailPage detail = run.Shows<DetailPage>();
            Assert.Equal(first[0].Text, detail.Descendants().OfType<Label>().ElementAt(1).Text);
            Assert.Contains("$3.09", detail.Descendants().OfType<Label>().Select(l => l.Text));

            // Leaving the detail page while offline triggers the connection alert.
            AppRun.Network(false);
            detail.Navigation.PopAsync();
            Assert.Equal("You are not connected to the Internet.", run.Alert());
        }

        // name, email, latest charge, TOTAL / MONTH / YEAR totals and the balance of a user with a card on file
        [Fact]
        public void ProfileShowsUserLatestChargeTotalsAndBalance()
        {
            // The balance is in cents: 1234 shows as "$12.34". TOTAL covers all three
            // transactions: 70 kWh, 4.5 hours shown as "4 hrs", and $17.50. MONTH covers only the
            // 2-day one: 10 kWh, 1 hrs, $2.50. YEAR covers the 2- and 100-day ones: 30 kWh, 3 hrs,
            // $7.50.
            AppRun run = AppRun.LoggedIn("profile@example.com", u => { u.iscardonfile = true; u.balance = 1234; Charged(u, 2, 10, 2.5); Charged(u, 100, 20, 5); Charged(u, 400, 40, 10); });
            Nav(run, "profile");
            run.Shows<ProfilePage>();
            // Waits for both the summary and the balance to load before reading them.
            run.Until(() => run.Find<View>("chargesummarydetails").IsVisible && Text(run, "balanceamount") != "");
            Assert.Equal(new[] { "Ada Volt", "profile@example.com", "$12.34" }, new[] { Text(run, "username"), Text(run, "useremail"), Text(run, "balanceamount") });
            Assert.Equal(new[] { "1:30", "10 kWh", "$2.50" }, new[] { Text(run, "latestduration"), Text(run, "latestkwh"), Text(run, "latestamount") });
            Assert.Equal(new[] { "70 kWh", "4 hrs", "$17.50" }, Totals(run));
            run.Tap(run.Label("MONTH"));
            Assert.Equal(new[] { "10 kWh", "1 hrs", "$2.50" }, Totals(run));
            run.Tap(run.Label("YEAR"));
            Assert.Equal(new[] { "30 kWh", "3 hrs", "$7.50" }, Totals(run));
            Nav(run, "history");
            run.Shows<ChargingActivity>();
            Nav(run, "profile");
            run.Shows<ProfilePage>();
            // Returning to the profile resets the period to TOTAL; only the TOTAL background is
            // then visible.
            run.Until(() => Totals(run)[0] == "70 kWh");   // back on the page: TOTAL again, and highlighted
            Assert.Equal((true, false), (run.Find<View>("chargesummarytotalbg").IsVisible, run.Find<View>("chargesummaryyearbg").IsVisible));
            run.Tap(run.Label("TOTAL"));
            Assert.Equal("70 kWh", Totals(run)[0]);
        }

        // ADD $10 fails while billing is unpaid; once paid, ADD $25 adds to the balance, shown at once
        [Fact]
        public void AddFundsNeedsPaidBilling()
        {
            // Billing.Paid starts false, so the first top-up fails and the balance stays at
            // "$0.00".
            AppRun run = AppRun.LoggedIn("funds@example.com", u => u.iscardonfile = true);
            Nav(run, "profile");
            run.Shows<ProfilePage>();
            run.Until(() => Text(run, "balanceamount") == "$0.00");
            run.Click("ADD $10");
            Assert.Equal("Oops! Request failed. Please try again.", run.Alert());
            server.Billing.Paid = true;
            run.Click("ADD $25");
            Assert.Equal("Your Sysanix account has been updated.", run.Alert());
            // $25 is stored as 2500 cents; the failed $10 added nothing.
            Assert.Equal(2500, AppRun.ServerUser("funds@example.com").balance);
            run.Until(() => Text(run, "balanceamount") == "$25.00");
        }

        // the profile window saves on the server (an empty field is refused); the password window checks its fields and the old password
        [Fact]
        public void ProfileAndPasswordWindows()
        {
            AppRun run = AppRun.LoggedIn("window@example.com");
            Nav(run, "profile");
            run.Shows<ProfilePage>();
            run.Click("UPDATE PROFILE");
            run.Shows<ProfileModal>();
            // A blank first name is refused before anything is saved.
            run.Type("unamefirst", "");
            run.Click("UPDATE");
            Assert.Equal("All fields are required", run.Alert());
            run.Type("unamefirst", "Grace");
            run.Click("UPDATE");
            Assert.Equal("Your profile has been updated.", run.Alert());
            run.Shows<ProfilePage>();
            // The shown name combines the new first name with the existing last name.
            run.Until(() => Text(run, "username") == "Grace Volt");
            Assert.Equal("Grace", AppRun.ServerUser("window@example.com").namefirst);

            run.Click("CHANGE PASSWORD");
            run.Shows<PasswordModal>();
            run.Click("UPDATE");
            Assert.Equal("All fields are required", run.Alert());
            // The new passwords match but the old one is wrong, so only the server's check fails.
            run.Type("oldpassword", "wrong1");
            run.Type("upassword", "newpass1");
            run.Type("upassword2", "newpass2");
            run.Click("UPDATE");
            Assert.Equal("Passwords must match", run.Alert());
            run.Type("upassword2", "newpass1");
            run.Click("UPDATE");
            Assert.Equal("Oops! Update failed. Please try again.", run.Alert());
            run.Type("oldpassword", "secret1");
            run.Click("UPDATE");
            Assert.Equal("Your password has been updated.", run.Alert());
            run.Shows<ProfilePage>();
            Assert.Equal("newpass1", AppRun.ServerUser("window@example.com").password);
        }

        // CANCEL SUBSCRIPTION (confirmed), RFID tokens added (10 digits only) and deleted (confirmed), LOG OUT
        [Fact]
        public void SubscriptionRfidTokensAndLogout()
        {
            // LogIn rather than LoggedIn, so the test waits for the scan page itself.
            AppRun run = AppRun.LogIn("rfid@example.com", u => u.issubscribed = true);
            User user = AppRun.ServerUser("rfid@example.com");
            run.Shows<ScanPage>();
            Nav(run, "profile");
            run.Shows<ProfilePage>();
            // Confirmation prompts are answered yes, so each confirmed action yields two alerts:
            // the prompt, then the result.
            run.answer = true;
            run.Click("CANCEL SUBSCRIPTION");
            Assert.Equal("This will cancel your Sysanix Subscription.", run.Alert());
            Assert.Equal("Your subscription has been canceled.", run.Alert());
            Assert.False(user.issubscribed);

            run.Click("ADD RFID TOKEN");
            run.Shows<RFIDmodal>();
            run.Type("rfidentry", "12345");
            run.Click("ADD TOKEN");
            Assert.Equal("Token numbers are 10 digits long", run.Alert());
            run.Type("rfidentry", "1234567890");
            run.Click("ADD TOKEN");
            Assert.Equal("Your RFID token has been added.", run.Alert());
            run.Shows<ProfilePage>();
            run.Until(() => run.Find<StackLayout>("rfidtokens").Descendants().OfType<Label>().Any(l => l.Text == "1234567890"));
            run.Click("X");
            Assert.Equal("This will delete Token 1234567890.", run.Alert());
            Assert.Equal("Token 1234567890 has been deleted.", run.Alert());
            // A deleted token stays on the server with status DISABLED and disappears from the
            // list.
            Assert.Equal("DISABLED", server.Rfids.Single(r => r.user == user).itemStatus);
            Assert.Empty(run.Find<StackLayout>("rfidtokens").Children);

            run.Click("LOG OUT");
            run.Shows<LoginPage>();
            // Logout removes the user's session token on the server asynchronously, hence the
            // wait.
            run.Until(() => !server.Tokens.ContainsValue(user));
        }

        // profile's Help link lists the categories, one shows its questions and answers; the contact form sends (an empty one is refused)
        [Fact]
        public void HelpCategoriesAndContactForm()
        {
            AppRun run = AppRun.LoggedIn("help@example.com");
            Nav(run, "profile");
            run.Shows<ProfilePage>();
            run.Tap(run.Label("Help"));
            HelpPage help = run.Shows<HelpPage>();
            CollectionView categories = run.Find<CollectionView>("catlist");
            Assert.Equal(new[] { "General Questions", "How To Charge" }, categories.ItemViews.Take(2).Select(v => v.Descendants().OfType<Label>().First().Text));
            // Selecting the second category's binding context opens that category's page.
            categories.SelectedItem = categories.ItemViews[1].BindingContext;
            HelpCategoryPage category = run.Shows<HelpCategoryPage>();
            // The page's labels are the category title, then the question, then the answer.
            string[] texts = category.Descendants().OfType<Label>().Select(l => l.Text).ToArray();
            Assert.Equal(new[] { "How To Charge", "How do I access a Sysanix charger?" }, texts.Take(2));
            Assert.StartsWith("By simply downloading", texts[2]);

            category.Navigation.PopAsync();
            run.Shows<HelpPage>();
            run.Click("SUBMIT");
            Assert.Equal("All fields are required", run.Alert());
            run.Type("contactsubject", "Billing");
            run.Type("contactmessage", "Two charges");
            run.Click("SUBMIT");
            Assert.Equal("Your message has been sent to Sysanix.", run.Alert());
            // The server stores each message as "email: subject: message".
            Assert.Contains("help@example.com: Billing: Two charges", server.Messages);
        }

        // "Report an Issue" on the charge page opens the contact window, which sends (an empty one is refused)
        [Fact]
        public void ReportAnIssueFromChargePage()
        {
            Station station = server.Stations[0];
            // An open charge created during login makes the app open on the charge page.
            AppRun run = AppRun.LogIn("issue@example.com", u => { u.iscardonfile = true; server.Charges.Add(new Charge { user = u, station = station, start = DateTime.UtcNow }); });
            try
            {
                run.Shows<ChargePage>();
                run.Tap(run.Label("Report an Issue"));
                run.Shows<ContactModal>();
                run.Click("SUBMIT");
                Assert.Equal("All fields are required", run.Alert());
                run.Type("contactsubject", "Cable");
                run.Type("contactmessage", "Loose plug");
                run.Click("SUBMIT");
                Assert.Equal("Your message has been sent to Sysanix.", run.Alert());
                run.Shows<ChargePage>();
                Assert.Contains("issue@example.com: Cable: Loose plug", server.Messages);
            }
            finally { server.EndCharge(station.sSerialNo, "Complete"); }
        }

        // the bar's history, scan and profile buttons switch tabs; scan shows the charge page while a charge is active
        [Fact]
        public void NavigationBarSwitchesTabs()
        {
            AppRun run = AppRun.LoggedIn("nav@example.com", u => u.iscardonfile = true);
            Nav(run, "history");
            run.Shows<ChargingActivity>();
            Nav(run, "profile");
            run.Shows<ProfilePage>();
            Nav(run, "charge");
            run.Shows<ScanPage>();

            run.EnterCode("70");
            run.Shows<ScanComplete>();
            try
            {
                run.Shows<ChargePage>();
                // Waits for the app's active-charge flag, which decides that the charge button
                // shows the charge page instead of scan.
                run.Until(() => App._chargeactive);
                Nav(run, "profile");
                run.Shows<ProfilePage>();
                run.Tap(run.Label("Charging History"));
                run.Shows<ChargingActivity>();
                Nav(run, "charge");
                run.Shows<ChargePage>();
            }
            finally { server.EndCharge("SX-0070", "Complete"); }
        }
    }
}
