/*
 * Modal page that adds an RFID token from the text entry. On update it checks Internet access and
 * the entry, hides the update button's text, disables both buttons and shows the activity
 * indicator, then submits the token through AddRFIDapi. On a 200 result it also runs GetRFIDsAPI
 * before closing the modal; on other failures it restores the buttons for another try.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.StyleSheets;
using Sysanix.Models;
using ZXing.Mobile;

namespace Sysanix.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class RFIDmodal : ContentPage
    {
        public RFIDmodal ()
        {
            InitializeComponent ();
        }

        async void OnUpdateButtonClicked(object sender, EventArgs e)
        {

			if (Connectivity.NetworkAccess != NetworkAccess.Internet)
			{
				await DisplayAlert("Sysanix", "You are not connected to the Internet.", "OK");
				return;
			}

			//User input 
			string rfidInput = rfidentry.Text;
			// Checked before Length so a null entry cannot throw; an empty string passes here and
			// is caught by the length check.
			if (rfidInput == null)
			{
				await DisplayAlert("Add RFID Token", "RFID token number is required", "OK");
				return;
			}

			// This counts characters, not digits, so any ten-character text gets through.
			if (rfidInput.Length != 10)
			{
				await DisplayAlert("Add RFID Token", "Token numbers are 10 digits long", "OK");
				return;
			}

			//Show busy indicator
            updatebutton.TextColor = Color.Transparent;
            updatebutton.IsEnabled = false;
            cancelbutton.IsEnabled = false;
            ai.IsRunning = true;
            ai.IsVisible = true;

			//Get webservice data and post results update as needed
			AddRFIDapi api = new AddRFIDapi(rfidInput);
			var statusCode = await api.SubmitRFID();

            ai.IsVisible = false;
            ai.IsRunning = false;

            // Only 200 and 403 close the modal; any other code shows an error and leaves the page
            // open.
            if (statusCode == 200)
            {
                GetRFIDsAPI rfidapi = new GetRFIDsAPI(0);
                await rfidapi.GetRFIDs();

                // A 403 from this lookup only skips the success alert; the modal still closes.
                if (rfidapi.status != 403)
                {
                    await DisplayAlert("Add RFID Token", "Your RFID token has been added.", "OK");
                }
                await Navigation.PopModalAsync();
            }
            else if (statusCode == 403)
            {
                await Navigation.PopModalAsync();
            }
            else
            {
                await DisplayAlert("Add RFID Token", "Oops! Update failed. Please try again.", "OK");
                // Undoes the busy state so the user can retry or cancel.
                updatebutton.TextColor = Color.FromHex("#404140");
                updatebutton.IsEnabled = true;
                cancelbutton.IsEnabled = true;
            }
        }

        async void OnCancelButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
	}
}
