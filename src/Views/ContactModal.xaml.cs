/*
 * A modal contact form that checks for Internet access and non-empty subject and message before
 * anything is sent. It then locks its buttons while ContactAPI submits a ContactObject, unlocks
 * them, and chooses what to do from the returned status code. Cancel closes the modal without
 * sending.
 */
using System;
using Sysanix.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sysanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactModal : ContentPage
    {
        public ContactModal()
        {
            InitializeComponent();
        }

        private async void OnContactButtonClicked(object sender, EventArgs e)
        {
            // Check internet connectivity
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert("Sysanix", "You are not connected to the Internet.", "OK");
                return;
            }

            var subject = contactsubject.Text;
            var message = contactmessage.Text;


            // Whitespace-only text still passes, because only null or empty strings are rejected.
            if (string.IsNullOrEmpty(subject) || string.IsNullOrEmpty(message))
            {
                await DisplayAlert("Sysanix", "All fields are required", "OK");
                return;
            }

            // Disabling both buttons stops a second submit or a dismissal while the request is
            // awaited.
            submitbutton.TextColor = Color.Transparent;
            submitbutton.IsEnabled = false;
            cancelbutton.IsEnabled = false;
            ai.IsRunning = true;
            ai.IsVisible = true;

            ContactObject co = new ContactObject { subject = subject, message = message };
            ContactAPI api = new ContactAPI(co);
            var responsecode = await api.SubmitForm();

            // The controls are restored before any alert, so a failed send leaves the form
            // editable for a retry.
            ai.IsVisible = false;
            ai.IsRunning = false;
            submitbutton.TextColor = Color.White;
            submitbutton.IsEnabled = true;
            cancelbutton.IsEnabled = true;

            // A 200 confirms and closes, a 403 closes without a message, and any other code keeps
            // the page open.
            if (responsecode == 200)
            {
                await DisplayAlert("Sysanix", "Your message has been sent to Sysanix.", "OK");
                await Navigation.PopModalAsync();
            }
            else if (responsecode == 403)
            {
                await Navigation.PopModalAsync();
            }
            else
            {
                await DisplayAlert("Sysanix", "Oops! Please try again.", "OK");
            }
        }

        private async void OnCancelButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
