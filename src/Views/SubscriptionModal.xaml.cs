/*
 * Modal page that starts a subscription and reports the outcome. A subscribe tap checks
 * connectivity, locks the buttons behind a spinner while SubscriptionStartAPI runs, then restores
 * them and branches on the returned status code, broadcasting the result through MessagingCenter
 * before closing.
 */
using System;
using Stripe;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Sysanix.Models;
using Xamarin.Forms.StyleSheets;

namespace Sysanix.Views
{
    public partial class SubscriptionModal : ContentPage
    {
        public SubscriptionModal()
        {
            InitializeComponent();
        }

        async void OnSubscribeButtonClicked(object sender, EventArgs e)
        {
            // Checked before any UI change, so an offline tap leaves both buttons enabled and the
            // modal open.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert("Sysanix", "You are not connected to the Internet.", "OK");
                return;
            }

            // Hiding the label and disabling both buttons stops a second subscribe or a cancel
            // while the request is pending.
            subscribebutton.TextColor = Color.Transparent;
            subscribebutton.IsEnabled = false;
            cancelbutton.IsEnabled = false;
            ai.IsRunning = true;
            ai.IsVisible = true;

            SubscriptionStartAPI subscriptionapi = new SubscriptionStartAPI();
            var result = await subscriptionapi.StartSubscription();

            ai.IsVisible = false;
            ai.IsRunning = false;
            subscribebutton.TextColor = Color.White;
            subscribebutton.IsEnabled = true;
            cancelbutton.IsEnabled = true;

            System.Console.WriteLine("Subscription result: " + result.ToString());

            // 200 and 404 each send a message and close, 403 closes silently, and any other code
            // leaves the modal open for a retry.
            if(result == 200)
            {
                await DisplayAlert("Sysanix", "Your Sysanix subscription has started. Your vehicle will now begin charging.", "OK");
                MessagingCenter.Send(this, "subscriptionenabled");
                await Navigation.PopModalAsync();
            }
            else if (result == 404)
            {
                await DisplayAlert("Sysanix", "We were unable to start your Sysanix subscription.", "OK");
                MessagingCenter.Send(this, "subscriptiondeclined");
                await Navigation.PopModalAsync();
            }
            else if(result == 403)
            {
                await Navigation.PopModalAsync();
            }
            else
            {
                await DisplayAlert("Sysanix", "Oops! Request failed. Please try again.", "OK");
            }
        }

        async void OnCancelButtonClicked(object sender, EventArgs e)
        {
            System.Console.WriteLine("overlay canceled");
            // Sends the same message as a 404, so listeners treat cancelling like a decline.
            MessagingCenter.Send(this, "subscriptiondeclined");

            await Navigation.PopModalAsync();
        }
    }
}
