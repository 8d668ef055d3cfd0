/*
 * Saves a credit card. Stripe turns the entered number, expiry and CVC into a payment method, and
 * only that method's id is passed to CardUpdate. The pickers get the month list and CardYearList's
 * years as their BindingContext. While the request runs, both buttons are disabled and the spinner
 * shows. Status 200 confirms and closes the modal; anything else shows an error and restores the
 * buttons.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Stripe;
using Sysanix.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sysanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StripeModal : ContentPage
    {
        /// <summary>
        /// Two-digit strings that long.Parse below turns into 1 to 12; for example, '01' becomes 1.
        /// </summary>
        List<string> months = new List<string> { "01", "02", "03", "04", "05", "06", "07", "08", "09", "10", "11", "12" };
        CardYearList yearlist = new CardYearList();

        public StripeModal()
        {
            InitializeComponent();

            monthpicker.BindingContext = months;
            yearpicker.BindingContext = yearlist.years;
        }

        async void OnSaveButtonClicked(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert("Sysanix", "You are not connected to the Internet.", "OK");
                return;
            }

            string number = cardnumber.Text;
            // A picker with nothing chosen gives null here, which the required-field check
            // catches.
            string month = monthpicker.SelectedItem?.ToString();
            string year = yearpicker.SelectedItem?.ToString();
            string cvc = cardcvc.Text;

            if (string.IsNullOrEmpty(number) || string.IsNullOrEmpty(month) || string.IsNullOrEmpty(year) || string.IsNullOrEmpty(cvc))
            {
                await DisplayAlert("Credit Card", "All fields are required", "OK");
                return;
            }

            savebutton.TextColor = Color.Transparent;
            savebutton.IsEnabled = false;
            cancelbutton.IsEnabled = false;
            ai.IsRunning = true;
            ai.IsVisible = true;

            // result stays 0 unless CardUpdate answers, so a Stripe or network failure takes the
            // error branch. Only a StripeException replaces the default message, using Stripe's
            // own text.
            int result = 0;
            string message = "Oops! Update failed. Please try again.";
            try
            {
                // The key and API base come from environment variables; a null apiBase lets
                // Stripe.net use its default address.
                StripeClient client = new StripeClient(Environment.GetEnvironmentVariable("SYSANIX_STRIPE_KEY"), apiBase: Environment.GetEnvironmentVariable("SYSANIX_STRIPE_URL"));
                PaymentMethod paymentmethod = await new PaymentMethodService(client).CreateAsync(new PaymentMethodCreateOptions
                {
                    Type = "card",
                    Card = new PaymentMethodCardOptions
                    {
                        Number = number,
                        ExpMonth = long.Parse(month),
                        ExpYear = long.Parse(year),
                        Cvc = cvc
                    }
                });

                CardUpdate cardupdate = new CardUpdate(new CardObject { paymentMethodId = paymentmethod.Id });
                result = await cardupdate.SubmitToken();
            }
            catch (StripeException ex)
            {
                Console.WriteLine("StripeModal: " + ex.Message);
                message = ex.Message;
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine("StripeModal: " + ex.Message);
            }

            // The spinner stops before either alert, so it is not left running behind the dialog.
            ai.IsVisible = false;
            ai.IsRunning = false;

            if (result == 200)
            {
                await DisplayAlert("Credit Card", "Your credit card has been saved.", "OK");
                // The modal closes only after the success alert is dismissed.
                await Navigation.PopModalAsync();
            }
            else
            {
                await DisplayAlert("Credit Card", message, "OK");
                savebutton.TextColor = Color.FromHex("#404140");
                savebutton.IsEnabled = true;
                cancelbutton.IsEnabled = true;
            }
        }

        async void OnCancelButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
