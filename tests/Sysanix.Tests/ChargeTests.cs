/*
 * Drives the app through AppRun as a logged-in user who enters station codes, then checks the
 * pages and labels against AppRun.server's Charges and Transactions. Server-side changes
 * (EndCharge, Delay, shifting a charge's start) are made while the app runs, to see how it reacts.
 * Tests that read the app's request log or notifications redirect Console.Out to a StringWriter
 * and restore it afterwards. Tests that simulate a dead or broken API point SYSANIX_API_URL
 * elsewhere, then set it back to the real server URL.
 */
using System;
using System.IO;
using System.Linq;
using SkiaSharp;
using Sysanix.Controls;
using Sysanix.Views;
using SysanixApi;
using Xamarin.Forms;
using Xunit;

namespace Sysanix.Tests
{
    public class ChargeTests
    {
        /// <summary>
        /// Waits for the charge page, then polls until the status label reads "CHARGING ", so
        /// callers go on only once a charge is running.
        /// </summary>
        static void Charging(AppRun run)
        {
            run.Shows<ChargePage>();
            run.Until(() => run.Find<Label>("updatedisplay").Text.StartsWith("CHARGING "));
        }

        // the charge starts on the server, the 30-second update shows
        // the server's figures and fills the ring, the stop button stops it on the server
        [Fact]
        public void ChargeShowsProgressAndStopButtonStopsIt()
        {
            // A card on file is needed to charge; the next test shows the server refusing a start
            // once iscardonfile is false.
            AppRun run = AppRun.LoggedIn("charge@example.com", AppRun.CardOnFile);
            run.EnterCode("70");
            Charging(run);
            Assert.Equal("100 Main Street, Level 2\nID: 70\n$0.25/kWh", run.Find<Label>("displayaddress").Text);
            // Takes the newest server charge as the one just started; a null end means it is still
            // running.
            Charge charge = AppRun.server.Charges.Last();
            Assert.Equal(("charge@example.com", "SX-0070", null), (charge.user.email, charge.station.sSerialNo, charge.end));

            charge.start = charge.start.AddHours(-5);   // five hours in: 36 kWh
            ActivityRing ring = run.Find<ActivityRing>("chargering");
            int green = 0;
            // Subscribed before the next server update so the repaint that follows is caught; each
            // paint overwrites the count with the number of exact-colour pixels in that snapshot.
            ring.PaintSurface += (sender, e) =>
            {
                using SKBitmap bitmap = SKBitmap.FromImage(e.Surface.Snapshot());
                green = bitmap.Pixels.Count(p => p == new SKColor(0x00, 0xE0, 0xBE));
            };
            // The limit of 45 is longer than the 30-second update interval, so at least one update
            // arrives.
            run.Until(() => run.Find<Label>("kwh").Text != "--", 45);
            Assert.Equal("36.1 kWh", run.Find<Label>("kwh").Text);
            Assert.Equal("5:00", run.Find<Label>("duration").Text);
            // At the $0.25/kWh shown in the address, 36.1 kWh comes to about $9.025, so the
            // pattern accepts any final cent digit.
            Assert.Matches(@"^\$9\.0\d$", run.Find<Label>("amount").Text);
            // Waits for the ring to reach 36 so that the pixel count checked next comes from a
            // paint after the update.
            run.Until(() => ring.GaugeValue == 36, 5);
            Assert.True(green > 10000, "green pixels: " + green);   // a 94° arc of the ring, 25 px wide

            run.Tap(run.Find<Image>("chargebutton"));
            run.Shows<ScanPage>();
            Assert.NotNull(charge.end);
            // This user has no other charge, so their first transaction is the one just stopped.
            Transaction transaction = AppRun.server.Transactions.First(t => t.user == charge.user);
            Assert.True(transaction.tkWh >= 36, "kWh: " + transaction.tkWh);
            Assert.Empty(run.alerts);

            // a new charge within the first one's 30 seconds is polled by its own timer only; a stop while its update is on the way
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            run.EnterCode("70");
            Charging(run);
            // With each answer delayed 4 seconds, settling 31 seconds leaves a progress request in
            // flight when stop is tapped.
            AppRun.server.Delay = TimeSpan.FromSeconds(4);
            run.Settle(31);
            AppRun.server.Delay = TimeSpan.Zero;
            run.Tap(run.Find<Image>("chargebutton"));
            run.Shows<ScanPage>();
            // Gives the delayed request time to finish after the stop.
            run.Settle(4);
            Console.SetOut(console);
            // Exactly one progress request is logged for the second charge, so the first charge's
            // timer did not poll as well.
            Assert.Single(output.ToString().Split('\n'), line => line.Contains("GET /api/chargestatus/SX-0070/progress"));
        }

        // the server ends the charge, complete or disconnected (a notification, back to scan); a start the server refuses
        [Fact]
        public void ServerEndingOrRefusingTheChargeReturnsToScan()
        {
            // Console is captured because both server-ended cases are detected only through the
            // notifications the app writes there.
            AppRun run = AppRun.LoggedIn("chargeend@example.com", AppRun.CardOnFile);
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            run.EnterCode("70");
            Charging(run);
            AppRun.server.Charges.Last().start = DateTime.UtcNow.AddMinutes(-30);   // half an hour in: a charge that completed
            // The app learns of the end only on its next status update, hence the 45 limit below.
            AppRun.server.EndCharge("SX-0070", "Complete");
            run.Until(() => output.ToString().Contains("Notification: Charge Complete: Your charge finished at "), 45);
            run.Shows<ScanPage>();

            run.EnterCode("70");
            Charging(run);
            AppRun.server.EndCharge("SX-0070", "Disconnected");
            run.Until(() => output.ToString().Contains("Notification: Charger Offline: Your charger is not accessible to the network."), 45);
            Console.SetOut(console);
            run.Shows<ScanPage>();

            // Turning off the card on the server makes the next start fail; afterwards no charge
            // of this user is open, as both earlier ones were ended.
            AppRun.ServerUser("chargeend@example.com").iscardonfile = false;
            run.EnterCode("70");
            Assert.Equal("Unable to start charge. Please try again.", run.Alert());
            run.Shows<ScanPage>();
            Assert.DoesNotContain(AppRun.server.Charges, c => c.user.email == "chargeend@example.com" && c.end == null);
        }

        // a code entered offline; the background checks find the station when the connection is back
        [Fact]
        public void CodeEnteredOfflineStartsTheChargeWhenConnected()
        {
            AppRun run = AppRun.LoggedIn("offlinecode@example.com", AppRun.CardOnFile);
            // With the network off, the code is accepted and held on the ScanComplete page.
            AppRun.Network(false);
            run.EnterCode("70");
            run.Shows<ScanComplete>();
            Assert.EndsWith("Your charge will start when Internet is available.", run.Find<Label>("spinnerlabel").Text);
            // After six seconds the app is still waiting rather than giving up.
            run.Settle(6);
            Assert.IsType<ScanComplete>(run.page);
            AppRun.Network(true);
            Charging(run);
            Assert.Contains(AppRun.server.Charges, c => c.user.email == "offlinecode@example.com" && c.station.sQRCode == "70" && c.end == null);
            // Ends the charge so station SX-0070 is free for later tests.
            AppRun.server.EndCharge("SX-0070", "Complete");
        }

        // a code entered offline for a station not available (back to scan), one on a weak connection requiring a subscription
        [Fact]
        public void CodeEnteredOfflineForUnavailableOrSubscriptionStation()
        {
            AppRun run = AppRun.LoggedIn("offline2@example.com", AppRun.CardOnFile);
            AppRun.Network(false);
            // Code 72 is a station that is unavailable, so once the network is back the pending
            // code leads back to scan.
            run.EnterCode("72");
            AppRun.Network(true);
            run.Shows<ScanPage>(10);

            Environment.SetEnvironmentVariable("SYSANIX_API_URL", "http://127.0.0.1:1/api/");   // a weak connection: no answer
            run.EnterCode("73");
            run.Shows<ScanComplete>();
            run.Until(() => run.Find<Label>("spinnerlabel").Text.EndsWith("Your charge will start when your Internet connection improves."));
            // Once the real URL is back, the pending code 73 reaches the server, which asks for a
            // subscription instead of starting a charge.
            Environment.SetEnvironmentVariable("SYSANIX_API_URL", AppRun.server.Url + "/api/");
            run.Shows<SubscriptionModal>(10);
            Assert.Empty(run.alerts);
            Assert.DoesNotContain(AppRun.server.Charges, c => c.user.email == "offline2@example.com");
        }

        // RECENT CHARGERS lists the stations the user charged at; BACK TO CODE returns
        [Fact]
        public void RecentChargersListsStations()
        {
            AppRun run = AppRun.LoggedIn("recent@example.com", AppRun.CardOnFile);
            User user = AppRun.ServerUser("recent@example.com");
            // Two finished transactions at different stations, one a few hours and one a few days
            // ago; each station shows three labels: address, city and ID.
            AppRun.server.Transactions.Add(new Transaction { user = user, station = AppRun.server.Stations[3], connect = DateTime.UtcNow.AddHours(-3), disconnect = DateTime.UtcNow.AddHours(-2) });
            AppRun.server.Transactions.Add(new Transaction { user = user, station = AppRun.server.Stations[0], connect = DateTime.UtcNow.AddDays(-3), disconnect = DateTime.UtcNow.AddDays(-3) });
            run.Click("RECENT CHARGERS");
            run.Shows<RecentChargers>();
            CollectionView stations = run.Find<CollectionView>("stations");
            // The list loads asynchronously; the labels are read only once ItemsSource is set.
            run.Until(() => stations.ItemsSource != null);
            Assert.Equal(new[] { "400 Lake Shore Drive, Garage B", "Chicago, IL", "ID: 73", "100 Main Street, Level 2", "Springfield, IL", "ID: 70" },
                stations.ItemViews.SelectMany(v => v.Descendants()).OfType<Label>().Select(l => l.Text));
            run.Click("BACK TO CODE");
            run.Shows<ScanPage>();
        }

        // the server answers an error
        [Fact]
        public void RecentChargersServerError()
        {
            AppRun run = AppRun.LoggedIn("recenterror@example.com", AppRun.CardOnFile);
            // A path the server answers with an error.
            Environment.SetEnvironmentVariable("SYSANIX_API_URL", AppRun.server.Url + "/broken/");
            run.Click("RECENT CHARGERS");
            run.Shows<RecentChargers>();
            run.Until(() => run.Find<Label>("stationerror").IsVisible);
            // Restored ahead of the assertions, so a failing assertion does not leave later tests
            // on the broken path.
            Environment.SetEnvironmentVariable("SYSANIX_API_URL", AppRun.server.Url + "/api/");
            Assert.Equal("Sorry, recent chargers not available.", run.Find<Label>("stationerror").Text);
            Assert.Empty(run.alerts);
        }

        // "Don't See a QR Code?" opens the help window, CLOSE closes it
        [Fact]
        public void ScanHelpOpensAndCloses()
        {
            // No card on file is needed to open the help window.
            AppRun run = AppRun.LoggedIn("scanhelp@example.com");
            run.Tap(run.Label("Don't See a QR Code?"));
            run.Shows<ScanHelpModal>();
            run.Click("CLOSE");
            run.Shows<ScanPage>();
        }
    }
}
