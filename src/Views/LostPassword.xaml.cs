/*
 * A Xamarin.Forms page with two password flows: one sends a lost-password request for an email
 * address, the other submits a reset token and a new password. Each handler checks connectivity
 * and input, then disables both buttons and shows its own activity indicator while it awaits the
 * API call. A status of 200 pops back to the root page; any other status re-enables the controls.
 * A size handler shrinks the layout on short screens and adds bottom padding on Android.
 */
using System;
using Sysanix.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sysanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LostPassword : ContentPage
    {
        public LostPassword()
        {
            InitializeComponent();
            // The handler sets fixed values, so each time SizeChanged fires it applies the same
            // result.
            SizeChanged += ScreenSizeChanged;
        }

        private async void OnSendButtonClicked(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet) {
                await DisplayAlert("Sysanix", "You are not connected to the Internet.", "OK");
                return;
            }
            string em = email.Text;
            if (string.IsNullOrEmpty(em)) {
                await DisplayAlert("Sysanix", "Enter your email address", "OK");
                return;
            }

            // A transparent text color hides the label without changing the button's size.
            // Disabling both buttons stops the other flow from starting while this request is
            // pending.
            sendbutton.TextColor = Color.Transparent;
            sendbutton.IsEnabled = false;
            resetbutton.IsEnabled = false;
            ai.IsRunning = true;
            ai.IsVisible = true;

            LostPasswordObject lp = new LostPasswordObject {
                email = em.ToLower()
            };
            LostPasswordAPI lpapi = new LostPasswordAPI(lp);
            int rc = await lpapi.SubmitLostPassword();

            ai.IsVisible = false;
            ai.IsRunning = false;

            // Only an exact 200 counts as success; any other status code goes to the retry branch.
            if (rc == 200) {
                await DisplayAlert("Sysanix", "Success! Please check your email for instructions.", "OK");
                await Navigation.PopToRootAsync(); // go to login
            }
            else {
                await DisplayAlert("Sysanix", "Oops! Please try again.", "OK");
                // This undoes the transparent color set before the call.
                sendbutton.TextColor = Color.FromHex("#404140");
                sendbutton.IsEnabled = true;
                resetbutton.IsEnabled = true;
            }
        }

        private async void OnResetButtonClicked(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet) {
                await DisplayAlert("Sysanix", "You are not connected to the Internet.", "OK");
                return;
            }
            string resettoken = token.Text;
            string password = upassword.Text;
            string password2 = upassword2.Text;
            // Null or empty fields are rejected, but whitespace-only input passes this check.
            if (string.IsNullOrEmpty(resettoken) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(password2)) {
                await DisplayAlert("Reset Password", "All fields are required", "OK");
                return;
            }
            // This is an ordinal string comparison, so case and trailing spaces must match
            // exactly.
            if (password != password2) {
                await DisplayAlert("Reset Password", "Passwords must match", "OK");
                return;
            }

            resetbutton.TextColor = Color.Transparent;
            resetbutton.IsEnabled = false;
            sendbutton.IsEnabled = false;
            resetai.IsRunning = true;
            resetai.IsVisible = true;

            // Only the first entry is sent; the second entry exists only for the match check
            // above.
            ResetPasswordObject rp = new ResetPasswordObject {
                token = resettoken,
                newPassword = password
            };
            ResetPasswordAPI rpapi = new ResetPasswordAPI(rp);
            int rc = await rpapi.ResetPassword();

            resetai.IsVisible = false;
            resetai.IsRunning = false;

            if (rc == 200) {
                await DisplayAlert("Reset Password", "Success! Tap OK to log in.", "OK");
                await Navigation.PopToRootAsync(); // go to login
            }
            else {
                await DisplayAlert("Reset Password", "Oops! Please try again.", "OK");
                resetbutton.TextColor = Color.FromHex("#404140");
                resetbutton.IsEnabled = true;
                sendbutton.IsEnabled = true;
            }
        }

        void ScreenSizeChanged(object sender, EventArgs e)
        {
            // At or below this height, fixed smaller sizes replace the layout's defaults; nothing
            // restores them if the height later grows.
            if (Height <= ScreenSizes.iPhoneSE) {
                logoimage.WidthRequest = 240;
                logoimage.HeightRequest = 62;
                lostframe.WidthRequest = 280;
                logintitle.FontSize = 24;
                sendbutton.WidthRequest = 250;
                sendbutton.HeightRequest = 40;

                tokenframe.WidthRequest = 280;
                resettitle.FontSize = 24;
                resetbutton.WidthRequest = 250;
                resetbutton.HeightRequest = 40;

                // Replacing the entry points the buttonwrap key at the value stored under
                // buttonwrapsmall.
                Resources["buttonwrap"] = Resources["buttonwrapsmall"];
            }
            if (Device.RuntimePlatform == Device.Android) {
                // Thickness is a struct, so it is copied, edited and assigned back. Setting
                // pagewrap.Padding.Bottom directly would not compile.
                Thickness pad = pagewrap.Padding;
                pad.Bottom = 30;
                pagewrap.Padding = pad;
            }
        }
    }
}
