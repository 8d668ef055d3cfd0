/*
 * Edits the signed-in user's profile, which is held in App._sysanixuser, on a modal page. The
 * constructor binds the form to that user and the state picker to the StateList, and it hooks
 * resizing so padding follows the page height. On Update, the handler checks connectivity and
 * required fields, then locks the buttons behind a spinner and sends a ProfileObject through
 * UpdateProfile. The returned status code decides the outcome: update the stored user and close,
 * close silently, or unlock the form so the user can retry.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Sysanix.Models;

namespace Sysanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileModal : ContentPage
    {
        /// <summary>
        /// Supplies the list of states that the picker offers.
        /// </summary>
        StateList statelist = new StateList();

        public ProfileModal()
        {
            InitializeComponent();
            this.SizeChanged += ScreenSizeChanged;

            // Set default input values
            userInfo.BindingContext = App._sysanixuser;
            statepicker.BindingContext = statelist.states;
            // Preselects the user's stored state, so an unchanged profile can pass the
            // required-state check.
            statepicker.SelectedItem = App._sysanixuser.state;
        }

        async void OnUpdateButtonClicked(object sender, System.EventArgs e)
        {
            // Only update profile if device is connected to the Internet
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert("Sysanix", "You are not connected to the Internet.", "OK");
                return;
            }

            // Get input values
            string unamefirst = this.unamefirst.Text;
            string unamelast = this.unamelast.Text;
            string uemail = this.uemail.Text;
            string uaddress1 = this.uaddress1.Text;
            string uaddress2 = this.uaddress2.Text;
            string ucity = this.ucity.Text;
            // SelectedItem is null when nothing is chosen, and the null-conditional then yields
            // null, which the required-field check rejects.
            string ustate = this.statepicker.SelectedItem?.ToString();
            string uzip = this.uzip.Text;
            string uphone = this.uphone.Text;

            // Check for required fields
            if (String.IsNullOrEmpty(unamefirst) || String.IsNullOrEmpty(unamelast) || String.IsNullOrEmpty(uemail) || String.IsNullOrEmpty(uaddress1) || String.IsNullOrEmpty(ucity) || String.IsNullOrEmpty(ustate) || String.IsNullOrEmpty(uzip) || String.IsNullOrEmpty(uphone))
            {
                await DisplayAlert("Update Profile", "All fields are required", "OK");
                return;
            }
            // Check for empty optional fields
            if (uaddress2 == null)
            {
                uaddress2 = "";
            }

            // Show activity indicator
            updatebutton.TextColor = Color.Transparent;
            updatebutton.IsEnabled = false;
            cancelbutton.IsEnabled = false;
            ai.IsRunning = true;
            ai.IsVisible = true;

            ProfileObject formdata = new ProfileObject();
            formdata.unamefirst = unamefirst;
            formdata.unamelast = unamelast;
            formdata.uaddress1 = uaddress1;
            formdata.uaddress2 = uaddress2;
            formdata.ucity = ucity;
            formdata.ustate = ustate;
            formdata.uzip = uzip;
            formdata.uphone = uphone;
            // The email is lowercased before sending, and that lowercased value is also what gets
            // stored locally on success.
            formdata.uemail = uemail.ToLower();

            // Submit profile update
            var profileupdate = new UpdateProfile(formdata);
            int code = await profileupdate.SubmitProfileUpdate();

            // Hide activity indicator
            ai.IsVisible = false;
            ai.IsRunning = false;

            if (code == 200)
            {
                // Update stored user info
                SysanixUser user = App._sysanixuser;
                user.namefirst = formdata.unamefirst;
                user.namelast = formdata.unamelast;
                user.address1 = formdata.uaddress1;
                user.address2 = formdata.uaddress2;
                user.city = formdata.ucity;
                user.state = formdata.ustate;
                user.zip = formdata.uzip;
                user.phone = formdata.uphone;
                user.email = formdata.uemail;
                App.Current.SetUser(user);

                // Alert success and exit modal
                await DisplayAlert("Update Profile", "Your profile has been updated.", "OK");
                await Navigation.PopModalAsync();
            } 
            else if (code == 403)
            {
                // Not authorized, so exit profile
                await Navigation.PopModalAsync();
            } 
            else
            {
                // Alert failure and remain in modal so user can retry
                await DisplayAlert("Update Profile", "Oops! Update failed. Please try again.", "OK");
                // Restores the label colour that was made transparent at submit.
                updatebutton.TextColor = Color.FromHex("#404140");
                updatebutton.IsEnabled = true;
                cancelbutton.IsEnabled = true;
            }
        }

        async void OnCancelButtonClicked(object sender, System.EventArgs e)
        {
            // Close modal without making any updates
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// The thresholds are tested from smallest to largest, and the first match wins. Pages
        /// taller than ScreenSizes.iPhonePlus keep their current padding.
        /// </summary>
        void ScreenSizeChanged(object sender, System.EventArgs e)
        {
            if (this.Height <= ScreenSizes.iPhoneSE)
            {
                // Resize for iPhone SE
                userInfo.Padding = new Thickness(0, 10, 0, 30);
            }
            else if (this.Height <= ScreenSizes.iPhoneSE2)
            {
                // Resize for iPhone SE 2
                userInfo.Padding = new Thickness(0, 20, 0, 20);
            }
            else if (this.Height <= ScreenSizes.iPhonePlus)
            {
                // Resize for iPhone Plus
                Thickness padding = userInfo.Padding;
                // Thickness is a struct, so only Top is changed on a copy, which is then
                // reassigned to keep the other three sides.
                padding.Top = 30;
                userInfo.Padding = padding;
            }
        }
    }
}
