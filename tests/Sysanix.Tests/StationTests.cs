/*
 * Drives card entry through StripeModal, station codes typed or scanned, and the subscription
 * window, checking the pages and the server's users, payment methods and charges. QrPicture writes
 * a QR image to a temp PNG; SYSANIX_CAMERA points at it, so SCAN CODE reads that file as the
 * camera picture. ChargeStarted waits for the server to hold an open charge, then ends it, so
 * every test leaves the station free.
 */
using System;
using System.IO;
using System.Linq;
using SkiaSharp;
using Sysanix.Views;
using SysanixApi;
using Xamarin.Forms;
using Xunit;

namespace Sysanix.Tests
{
    public class StationTests
    {
        /// <summary>
        /// Fills every field of the card form, with fixed picker entries and CVC, so only the card
        /// number varies between tests.
        /// </summary>
        static void EnterCard(AppRun run, string number)
        {
            run.Click("ADD CREDIT CARD");
            run.Shows<StripeModal>();
            run.Type("cardnumber", number);
            run.Find<Picker>("monthpicker").SelectedIndex = 11;
            run.Find<Picker>("yearpicker").SelectedIndex = 1;
            run.Type("cardcvc", "123");
            run.Click("SAVE");
        }

        /// <summary>
        /// Reads the non-null labels directly inside the station panel, skipping the first; the
        /// tests expect address, city and ID.
        /// </summary>
        static string[] StationLabels(AppRun run) =>
            run.page.Descendants().OfType<Label>().Where(l => l.Parent == run.Find<FlexLayout>("station") && l.Text != null).Skip(1).Select(l => l.Text).ToArray();

        // the charge page has started the charge on the server; the station ends it so the next test finds it free
        static void ChargeStarted(AppRun run, string email, string serial)
        {
            run.Shows<ChargePage>();
            // Waits for the server to hold an open charge for this user at this serial.
            run.Until(() => AppRun.server.Charges.Any(c => c.end == null && c.user == AppRun.ServerUser(email) && c.station.sSerialNo == serial));
            AppRun.server.EndCharge(serial, "Complete");
        }

        static string QrPicture(string text)
        {
            // A 200x200 module matrix is painted pixel by pixel, black or white, and saved as a
            // PNG under a unique temp name.
            ZXing.Common.BitMatrix matrix = new ZXing.QrCode.QRCodeWriter().encode(text, ZXing.BarcodeFormat.QR_CODE, 200, 200);
            string file = Path.Combine(Path.GetTempPath(), "sysanix-qr-" + Guid.NewGuid() + ".png");
            using (SKBitmap bitmap = new SKBitmap(200, 200))
            {
                for (int x = 0; x < 200; x++)
                    for (int y = 0; y < 200; y++)
                        bitmap.SetPixel(x, y, matrix[x, y] ? SKColors.Black : SKColors.White);
                using (FileStream stream = File.Create(file))
                    bitmap.Encode(stream, SKEncodedImageFormat.Png, 100);
            }
            return file;
        }

        // without a card only ADD CREDIT CARD; a good card goes to Stripe, the server has it on file, SCAN/ENTER CODE appear
        [Fact]
        public void AddCreditCardPutsCardOnFile()
        {
            AppRun run = AppRun.LoggedIn("card@example.com");
            // Without a card only the add-card button shows; the scan and enter-code row stays
            // hidden.
            Assert.True(run.Find<Button>("addcardbutton").IsVisible);
            Assert.False(run.Find<FlexLayout>("buttonrow").IsVisible);

            EnterCard(run, "4242424242424242");
            Assert.Equal("Your credit card has been saved.", run.Alert());
            run.Shows<ScanPage>();
            Assert.True(run.Find<FlexLayout>("buttonrow").IsVisible);
            Assert.False(run.Find<Button>("addcardbutton").IsVisible);
            Assert.True(AppRun.ServerUser("card@example.com").iscardonfile);
            Assert.Contains(AppRun.ServerUser("card@example.com").paymentmethod, AppRun.server.PaymentMethods);
        }

        // a bad card number gives Stripe's card error and no card on file
        [Fact]
        public void BadCardNumberIsRefused()
        {
            AppRun run = AppRun.LoggedIn("badcard@example.com");
            // Differs from the good number only in the last digit; the modal stays open and the
            // server records no card.
            EnterCard(run, "4242424242424241");
            Assert.Equal("Your card number is incorrect.", run.Alert());
            Assert.IsType<StripeModal>(run.page);
            Assert.False(AppRun.ServerUser("badcard@example.com").iscardonfile);
        }

        // ENTER CODE 70 shows the station, then after three seconds the charge page starts the charge
        [Fact]
        public void EnteredCodeShowsStationThenCharge()
        {
            AppRun run = AppRun.LoggedIn("enter@example.com", AppRun.CardOnFile);
            run.EnterCode("70");
            run.Shows<ScanComplete>();
            run.Until(() => run.Find<FlexLayout>("station").IsVisible);
            Assert.Equal(new[] { "100 Main Street, Level 2", "Springfield, IL", "ID: 70" }, StationLabels(run));
            ChargeStarted(run, "enter@example.com", "SX-0070");
            Assert.Empty(run.alerts);
        }

        // unknown and unavailable codes alert and return to scan; "Not My Code!" returns; then FORCE START CHARGE, tapped twice, starts at once
        [Fact]
        public void EnteredCodeMistakesNotMyCodeAndForceStart()
        {
            AppRun run = AppRun.LoggedIn("entermistakes@example.com", AppRun.CardOnFile);
            run.EnterCode("99");
            // Unknown code 99 reports the server's 404.
            Assert.Equal("Station not found. Please try again.(Error 404)", run.Alert());
            run.Shows<ScanPage>();

            run.EnterCode("72");
            Assert.Equal("That station is not available for charging.", run.Alert());
            run.Shows<ScanPage>();

            run.EnterCode("70");
            run.Shows<ScanComplete>();
            run.Until(() => run.Find<FlexLayout>("station").IsVisible);
            run.Tap(run.Label("Not My Code!"));
            run.Shows<ScanPage>();
            // Waiting past the three seconds shows that "Not My Code!" also stopped the charge
            // from starting.
            run.Settle(3.5);
            Assert.IsType<ScanPage>(run.page);

            // Clicked directly, ENTER CODE still leads to the station again.
            run.Click("ENTER CODE");
            run.Until(() => run.page is ScanComplete && run.Find<FlexLayout>("station").IsVisible);
            run.Click("FORCE START CHARGE");
            // A second tap must still lead to a single started charge on the charge page.
            run.Click("FORCE START CHARGE");
            ChargeStarted(run, "entermistakes@example.com", "SX-0070");
        }

        // SCAN CODE reads the camera's QR picture of 70: the station, then the charge page
        [Fact]
        public void ScannedCodeShowsStationThenCharge()
        {
            AppRun run = AppRun.LoggedIn("scan@example.com", AppRun.CardOnFile);
            Environment.SetEnvironmentVariable("SYSANIX_CAMERA", QrPicture("70"));
            run.Click("SCAN CODE");
            run.Shows<ScanComplete>();
            run.Until(() => run.Find<FlexLayout>("station").IsVisible);
            Assert.Equal(new[] { "100 Main Street, Level 2", "Springfield, IL", "ID: 70" }, StationLabels(run));
            ChargeStarted(run, "scan@example.com", "SX-0070");
        }

        // a picture with no QR code: nothing happens
        [Fact]
        public void PictureWithoutCodeDoesNothing()
        {
            AppRun run = AppRun.LoggedIn("noscan@example.com", AppRun.CardOnFile);
            string file = Path.Combine(Path.GetTempPath(), "sysanix-blank-" + Guid.NewGuid() + ".png");
            using (SKBitmap bitmap = new SKBitmap(200, 200))
            using (FileStream stream = File.Create(file))
            {
                // An all-white image has no code to decode.
                bitmap.Erase(SKColors.White);
                bitmap.Encode(stream, SKEncodedImageFormat.Png, 100);
            }
            Environment.SetEnvironmentVariable("SYSANIX_CAMERA", file);
            run.Click("SCAN CODE");
            run.Settle(1);
            Assert.IsType<ScanPage>(run.page);
            Assert.Empty(run.alerts);
            // No code was stored, so nothing follows from the scan.
            Assert.Null(App._qrcode);
        }

        // station 73 needs a subscription; with billing paid SUBSCRIBE subscribes on the server and goes on to charge
        [Fact]
        public void SubscriptionPaidStartsCharge()
        {
            AppRun run = AppRun.LoggedIn("subscribe@example.com", AppRun.CardOnFile);
            // Paid billing must be set before the code is entered, so the subscribe request
            // succeeds.
            AppRun.server.Billing.Paid = true;
            run.EnterCode("73");
            run.Shows<SubscriptionModal>();
            run.Click("SUBSCRIBE");
            Assert.Equal("Your Sysanix subscription has started. Your vehicle will now begin charging.", run.Alert());
            Assert.True(AppRun.ServerUser("subscribe@example.com").issubscribed);
            ChargeStarted(run, "subscribe@example.com", "SX-0073");
        }

        // unpaid billing declines the subscription, CANCEL closes the window; both return to scan
        [Fact]
        public void SubscriptionDeclinedOrCancelledReturnsToScan()
        {
            AppRun run = AppRun.LoggedIn("subdeclined@example.com", AppRun.CardOnFile);
            run.EnterCode("73");
            run.Shows<SubscriptionModal>();
            // Billing is unpaid by default, so the subscription is declined.
            run.Click("SUBSCRIBE");
            Assert.Equal("We were unable to start your Sysanix subscription.", run.Alert());
            run.Shows<ScanPage>();

            run.Click("ENTER CODE");
            run.Shows<SubscriptionModal>();
            run.Click("CANCEL");
            run.Shows<ScanPage>();
            // Only the decline produced an alert; CANCEL closes the window silently, and no charge
            // was started.
            Assert.Single(run.alerts);
            Assert.False(AppRun.ServerUser("subdeclined@example.com").issubscribed);
            Assert.DoesNotContain(AppRun.server.Charges, c => c.user == AppRun.ServerUser("subdeclined@example.com"));
        }
    }
}
