/*
 * Logs the user in from the email and password fields. After the connectivity and empty-field
 * checks, it disables the button and shows the spinner while SysanixLogin runs. On status 200 it
 * fetches the user and stores it in App before the shell page shows. On any other status it stops
 * the spinner, shows an alert and restores the button. Two labels push the sign-up and
 * lost-password pages.
 */
using System;
using Sysanix.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sysanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
        }

        async void OnLoginButtonClicked(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert("Sysanix", "You are not connected to the Internet.", "OK");
                return;
            }

            string em = email.Text;
            string pw = upassword.Text;
            if (string.IsNullOrEmpty(em) || string.IsNullOrEmpty(pw))
            {
                await DisplayAlert("Sysanix Login", "All fields are required", "OK");
                return;
            }

            // Transparent text hides the caption while the button is disabled.
            loginbutton.TextColor = Color.Transparent;
            loginbutton.IsEnabled = false;
            ai.IsRunning = true;
            ai.IsVisible = true;

            SysanixLogin login = new SysanixLogin(new LoginObject
            {
                email = em.ToLower(),
                password = pw
            });
            int response = await login.SubmitLogin();

            if (response == 200)
            {
                SysanixUserAPI userapi = new SysanixUserAPI();
                await userapi.GetUser();
                // If fetching the user fails, login still goes on to the shell without setting
                // App's user.
                if (userapi.status == 200)
                {
                    App.Current.SetUser(userapi.user);
                    App.Current.SetUserRefreshed();
                }
                Console.WriteLine("login successful");
                App.Current.ShowShellPage();
                return;
            }

            ai.IsVisible = false;
            ai.IsRunning = false;

            await DisplayAlert("Sysanix Login", "Oops! Login failed. Please try again.", "OK");
            loginbutton.TextColor = Color.FromHex("#404140");
            loginbutton.IsEnabled = true;
        }

        async void OnSignupLabelClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SignupPage());
        }

        async void OnLostPasswordLabelClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new LostPassword());
        }
    }
}
