/*
 * Collects account details from the entry fields and the state picker, checks them, and submits
 * them through SysanixSignup. The checkbox handler keeps an agreement flag that the signup handler
 * requires before it submits anything. During submission the button is hidden and disabled and the
 * activity indicator runs. A 200 status returns to the root page; any other status re-enables the
 * button so the user can retry. The size handler shrinks the layout on small screens and adds
 * bottom padding on Android.
 */
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;
using Sysanix.Models;


namespace Sysanix.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SignupPage : ContentPage
	{
		/// <summary>
		/// Set only by OnCheckBoxChanged and false at first, so signup is refused until the box has
		/// been checked.
		/// </summary>
		bool input_agreement;
		StateList statelist = new StateList();

		/// <summary>
		/// The getter builds a new Command on each access; XAML taps bind to it because the page is
		/// its own BindingContext, and the tapped URL is passed in.
		/// </summary>
		public ICommand TapCommand => new Command<string>(async (string url) =>
                                                          {
                                                              await Launcher.OpenAsync(url);
                                                          });

		public SignupPage()
		{
			InitializeComponent();

			this.SizeChanged += ScreenSizeChanged;
			this.BindingContext = this; //for commands
			// The picker takes the state list as its own binding context, so the page-level
			// context does not feed its items.
			statepicker.BindingContext = statelist.states;
		}

		void OnCheckBoxChanged(object sender, CheckedChangedEventArgs e)
		{
			if (e.Value == true)
			{
				input_agreement = true;
			}
			else
			{
				input_agreement = false;
			}
		}

		async void OnSignupButtonClicked(object sender, EventArgs e)
		{
			if (Connectivity.NetworkAccess != NetworkAccess.Internet) 
			{
				await DisplayAlert("Sysanix", "You are not connected to the Internet.", "OK");
				return;		
			}

			string email, password, password2, first, last, addr1, addr2, city, state, zip, phone;

			//needed to move these to the if else conditions when using pickers/combo boxes
			first = unamefirst.Text;
			last = unamelast.Text;
			email = uemail.Text;
			password = upassword.Text;
			password2 = upassword2.Text;
			addr1 = uaddress1.Text;
			addr2 = uaddress2.Text;
			city = ucity.Text;
			// With no selection the state becomes an empty string, which the required-field check
			// below rejects.
			if(statepicker.SelectedItem != null)
			{
				state = statepicker.SelectedItem.ToString();
			}
			else
			{
				state = "";
			}
			zip = uzip.Text;
			phone = uphone.Text;

			if(string.IsNullOrEmpty(first) ||
			   string.IsNullOrEmpty(last) ||
			   string.IsNullOrEmpty(email) ||
			   string.IsNullOrEmpty(password) ||
			   string.IsNullOrEmpty(password2) ||
			   string.IsNullOrEmpty(addr1) ||
			   string.IsNullOrEmpty(city) ||
			   state == "" ||
			   string.IsNullOrEmpty(zip) ||
			   string.IsNullOrEmpty(phone) ||
			   !input_agreement)
			{
				await DisplayAlert("Sysanix Signup", "All fields are required", "OK");
				return;
			}

			if (password != password2)
			{
				await DisplayAlert("Sysanix Signup", "Passwords must match", "OK");
				return;
			}

			// The second address line is optional, so null is turned into an empty string before
			// it goes into the SignupObject.
			if (addr2 == null)
			{
				addr2 = "";
			}

			// Transparent text lets the spinner show in its place, and disabling the button stops
			// a second submission while the request runs.
			signupbutton.TextColor = Color.Transparent;
			signupbutton.IsEnabled = false;
			ai.IsRunning = true;
			ai.IsVisible = true;

			SignupObject signup = new SignupObject();
			signup.upassword = password;
			signup.unamefirst = first;
			signup.unamelast = last;
			signup.uaddress1 = addr1;
			signup.uaddress2 = addr2;
			signup.ucity = city;
			signup.ustate = state;
			signup.uzip = zip;
			signup.uphone = phone;
			signup.uemail = email.ToLower();

			SysanixSignup csignup = new SysanixSignup(signup);

			int response = await csignup.SubmitSignup();

			ai.IsVisible = false;
			ai.IsRunning = false;

			// Only exactly 200 counts as success; any other value takes the retry path.
			if(response == 200)
			{
				await DisplayAlert("Sysanix Signup", "Congratulations! Use your new username and password to log in.", "OK");
                await Navigation.PopToRootAsync();
			}
			else
			{
				await DisplayAlert("Sysanix Signup", "Oops! Signup failed. Please try again.", "OK");
				// Restores the text color that was hidden before submission.
				signupbutton.TextColor = Color.FromHex("#404140");
				signupbutton.IsEnabled = true;
			}

		}

		void ScreenSizeChanged(object sender, EventArgs e)
		{
			// this is the best i can do to adjust the layout since iOS and Android
			// have different run times when this event triggers. logo and signup frame
			// should ideally start out different sizes to process animation in xaml
            if (Height <= ScreenSizes.iPhoneSE)
            {
                logoimage.WidthRequest = 240;
                logoimage.HeightRequest = 62;
                signupframe.WidthRequest = 280;
                logintitle.FontSize = 24;
            }
            // Thickness is a value type, so the padding is read, changed and assigned back to take
            // effect.
            if (Device.RuntimePlatform == Device.Android)
            {
                var padding = pagewrap.Padding;
                padding.Bottom = 30;
                pagewrap.Padding = padding;
            }
		}

	}
}
