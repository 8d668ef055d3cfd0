/*
 * Collects the current password and a new password typed twice, and sends the change only when
 * there is Internet access, no field is empty and the two new entries match. During the request
 * the buttons are disabled and an activity indicator shows. A 200 result closes the modal; any
 * other result shows an alert and re-enables the buttons. Cancel just closes the modal.
 */
using Sysanix.Models;
using System;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Sysanix.Views
{
    public partial class PasswordModal : ContentPage
    {
        public PasswordModal()
        {
            InitializeComponent();
        }

        async void OnUpdateButtonClicked(object sender, EventArgs e)
        {
            // Connectivity is checked first, so with no network no field is validated and nothing
            // is sent.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert("Sysanix", "You are not connected to the Internet.", "OK");
            }
            else
            {
                var oldpass = oldpassword.Text;
                var userpass = upassword.Text;
                var userpass2 = upassword2.Text;

                // Only null or empty text is rejected; a whitespace-only entry passes this check.
                if (string.IsNullOrEmpty(oldpass) || string.IsNullOrEmpty(userpass) || string.IsNullOrEmpty(userpass2))
                {
                    await DisplayAlert("Change Password", "All fields are required", "OK");
                }
                else if (userpass != userpass2)
                {
                    await DisplayAlert("Change Password", "Passwords must match", "OK");
                }
                else
                {
                    //change look of button
                    updatebutton.TextColor = Color.Transparent;
                    // Disabling both buttons stops a second submit or leaving the page while the
                    // request is pending.
                    updatebutton.IsEnabled = false;
                    cancelbutton.IsEnabled = false;

                    //start activity indicator
                    ai.IsRunning = true;
                    ai.IsVisible = true;

                    //call api
                    PasswordObject passwordobject = new PasswordObject
                    {
                        oldPassword = oldpass,
                        newPassword = userpass
                    };
                    UpdatePassword passwordupdate = new UpdatePassword(passwordobject);
                    int result = await passwordupdate.SubmitPasswordUpdate();

                    //stop activity indicator
                    ai.IsVisible = false;
                    ai.IsRunning = false;

                    // Only exactly 200 counts as success; for example, 204 takes the failure
                    // branch.
                    if (result == 200)
                    {
                        await DisplayAlert("Change Password", "Your password has been updated.", "OK");
                        // The buttons stay disabled here because the page is removed.
                        await Navigation.PopModalAsync();
                    }
                    else
                    {
                        await DisplayAlert("Change Password", "Oops! Update failed. Please try again.", "OK");
                        // Restores the text color that was made transparent before the request.
                        updatebutton.TextColor = Color.FromHex("#404140");
                        updatebutton.IsEnabled = true;
                        cancelbutton.IsEnabled = true;
                    }
                }
            }
        }

        async void OnCancelButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
