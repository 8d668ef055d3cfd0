/*
 * Code-behind for a help screen that lists help categories from a view model, opens a category
 * page on selection, and submits a contact form through ContactAPI. It also resizes parts of the
 * layout to fit the screen height. The page pops back to the root when App._loggedin is false or
 * when the submission returns 403.
 */
using System;
using Sysanix.Help;
using Sysanix.Models;
using System.Linq;
using Xamarin.Forms;

namespace Sysanix.Views
{
    public partial class HelpPage : ContentPage
    {
        public HelpPage()
        {
            InitializeComponent();

            // Height is not known until layout, so sizing happens in this handler rather than in
            // the constructor.
            this.SizeChanged += ScreenSizeChanged;

            BindingContext = new HelpCategoriesViewModel();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Restores the title that is blanked before a category page is pushed.
            Title = "HELP";

            if ( ! App._loggedin )
            {
                await Navigation.PopToRootAsync();
            }
        }

        async void OnCategorySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also handles the empty selection caused by clearing SelectedItem below, which would
            // otherwise re-enter this handler.
            if (!(e.CurrentSelection.FirstOrDefault() is HelpCategory category))
            {
                return;
            }

            Title = "";

            await Navigation.PushAsync(new HelpCategoryPage(category));

            var cv = (CollectionView) sender;
            // Clearing the selection lets the same category be tapped again after returning.
            cv.SelectedItem = null;
        }

        async void OnContactButtonClicked(object sender, EventArgs e)
        {
            var subject = contactsubject.Text;
            var message = contactmessage.Text;

            if ( string.IsNullOrEmpty(subject) || string.IsNullOrEmpty(message) )
            {
                await DisplayAlert("Sysanix", "All fields are required", "OK");
                return;
            }

            // Hides and disables the button while the activity indicator runs, so the form cannot
            // be sent twice.
            submitbutton.TextColor = Color.Transparent;
            submitbutton.IsEnabled = false;
            ai.IsRunning = true;
            ai.IsVisible = true;

            var co = new ContactObject { subject = subject, message = message };
            var api = new ContactAPI(co);

            var response = await api.SubmitForm();

            ai.IsVisible = false;
            ai.IsRunning = false;
            submitbutton.TextColor = Color.White;
            submitbutton.IsEnabled = true;

            // The response is a status code: 200 clears the fields, 403 leaves the page, and any
            // other code asks the user to retry.
            if ( response == 200 )
            {
                contactsubject.Text = "";
                contactmessage.Text = "";
                await DisplayAlert("Sysanix", "Your message has been sent to Sysanix.", "OK");
            }
            else if (response == 403)
            {
                await Navigation.PopToRootAsync();
            }
            else
            {
                await DisplayAlert("Sysanix", "Oops! Please try again.", "OK");
            }

            return;
        }

        void ScreenSizeChanged(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Only the first threshold that the height is at or below applies. Heights above
                // all of them keep their earlier values.
                if (this.Height <= ScreenSizes.iPhoneSE) // <- iphone SE
                {

                    pagetitle.FontSize = 24;

                    catlist.HeightRequest = 180;
                    // Elements that look up CatEntry dynamically switch to the SE variant.
                    Resources["CatEntry"] = Resources["CatEntrySE"];
                    navspacer.HeightRequest = 145;
                }
                else if (this.Height <= ScreenSizes.iPhonePlus) // <- iphone Plus
                {
                    navspacer.HeightRequest = 150;
                }
                else if (this.Height <= ScreenSizes.iPhonePro) // <- iphone Pro
                {
                    navspacer.HeightRequest = 130;
                }

            }

            if (Device.RuntimePlatform == Device.Android)
            {                
                if (this.Height <= ScreenSizes.AndroidHDPI) // <- HDPI Android (GS4, 5 Mini)
                {
                    catlist.HeightRequest = 225;
                }
            }
        }
    }
}
