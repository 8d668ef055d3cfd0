/*
 * Drives a signed-in user's profile screen: name and email, the card-on-file balance with fixed
 * top-up buttons, the subscription cancel option, the list of RFID tokens, the latest charge and a
 * charge summary. Each time the page appears while logged in, it resets the summary tab to "total"
 * and calls RefreshPage. RefreshPage fills the local sections from App._sysanixuser and
 * App._rfidlist, then awaits the transaction and summary requests. The three summaries are kept in
 * fields so the tab handlers can swap the bound data without new requests. Modal pages for card,
 * profile and RFID edits re-run the matching update methods once their push call returns, but only
 * while the user is still logged in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sysanix.Models;
using Sysanix.Controls;
using ZXing;
using ZXing.Common;
using ZXing.Mobile;

namespace Sysanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        /// <summary>
        /// Holds the selected summary tab, "total", "month" or "year", so a handler can ignore a
        /// tap on the tab already shown.
        /// </summary>
        string chargesummaryflag;
        TransactionSummaryAPI summarytotal;
        TransactionSummaryAPI summarymonth;
        TransactionSummaryAPI summaryyear;

        /// <summary>
        /// Maps each token's rawrfid text to the Grid built for it, so DeleteRFIDentry can find and
        /// remove that row. It is rebuilt on every UpdateRFIDlist call.
        /// </summary>
        Dictionary<string, Grid> rfidlist;

        public ProfilePage()
        {
            InitializeComponent();
            SizeChanged += ScreenSizeChanged;

            MessagingCenter.Subscribe<AppShell>(this, "profile", (sender) =>
            {
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (App._loggedin == false) return;

            Title = "YOUR PROFILE";

            // RefreshPage binds summarytotal.summary first, so the flag and the highlighted
            // background are set to "total" to match it.
            chargesummaryflag = "total";
            chargesummarytotalbg.IsVisible = true;
            chargesummarymonthbg.IsVisible = false;
            chargesummaryyearbg.IsVisible = false;

            RefreshPage();
        }

        /// <summary>
        /// This is async void, so callers do not wait for it. The local sections are filled before
        /// the internet check so they show even offline. Only the network sections wait on
        /// requests.
        /// </summary>
        async void RefreshPage()
        {
            ai.IsVisible = true;
            ai.IsRunning = true;

            aisummary.IsVisible = true;
            aisummary.IsRunning = true;

            headerstatus.IsVisible = true;
            chargingdetailsstack.IsVisible = true;
            latestchargestack.IsVisible = false;
            chargesummarydetails.IsVisible = false;

            UpdateUserName();
            CheckCardonfile();
            UpdateSubscriptionButton();
            UpdateRFIDlist();

            // Offline, both spinners and the header are hidden and no request is sent.
            // chargingdetailsstack stays visible with chargesummarydetails still hidden.
            if (!App.Current.CheckInternet())
            {
                ai.IsVisible = false;
                ai.IsRunning = false;

                aisummary.IsVisible = false;
                aisummary.IsRunning = false;

                headerstatus.IsVisible = false;

                return;
            }

            TransactionAPI transactionapi = new TransactionAPI();
            await transactionapi.GetTransactions();

            ai.IsVisible = false;
            ai.IsRunning = false;

            if (transactionapi.status == 200)
            {
                //Current charge holder
                if (transactionapi.transactions.Any())
                {
                    // The first entry of the returned transactions is the one shown as the latest
                    // charge.
                    latestcharge.BindingContext = transactionapi.transactions.First();

                    latestchargestack.IsVisible = true;
                }
                else
                {
                    headerstatus.IsVisible = false;
                }
            }
            else if (transactionapi.status == 403)
            {
                // On 403 the method stops here, so the summaries are not requested and the summary
                // spinner is left as it is.
                return;
            }
            else
            {
                headerstatus.IsVisible = false;
            }



            //Charging details holder
            summarytotal = new TransactionSummaryAPI(0);
            // The three summaries are built with 0, 30 and 365 and awaited one after another. Any
            // 403 ends the method before the spinner is hidden.
            summarymonth = new TransactionSummaryAPI(30);
            summaryyear = new TransactionSummaryAPI(365);

            await summarytotal.GetSummary();
            if (summarytotal.status == 403) return;

            await summarymonth.GetSummary();
            if (summarymonth.status == 403) return;

            await summaryyear.GetSummary();
            if (summaryyear.status == 403) return;

            aisummary.IsVisible = false;
            aisummary.IsRunning = false;

            // The details are shown only if all three summaries loaded. This lets each tab handler
            // rely on a status of 200 before it rebinds.
            if (summarytotal.status == 200 && summarymonth.status == 200 && summaryyear.status == 200)
            {
                chargesummarydetails.BindingContext = summarytotal.summary;
                chargesummarydetails.IsVisible = true;
            }
            else
            {
                chargingdetailsstack.IsVisible = false;
            }
        }

        /// <summary>
        /// Each tab handler returns early if its tab is already selected, or if its summary is
        /// still null (RefreshPage has not reached it) or did not return 200. Otherwise it moves
        /// the highlight and rebinds chargesummarydetails to that summary.
        /// </summary>
        void showchargesummarytotal(object sender, EventArgs e)
        {
            if (chargesummaryflag == "total" || summarytotal == null || summarytotal.status != 200) return;

            chargesummarytotalbg.IsVisible = true;
            chargesummarymonthbg.IsVisible = false;
            chargesummaryyearbg.IsVisible = false;

            chargesummarydetails.BindingContext = summarytotal.summary;

            chargesummaryflag = "total";
        }

        void showchargesummarymonth(object sender, EventArgs e)
        {
            if (chargesummaryflag == "month" || summarymonth == null || summarymonth.status != 200) return;

            chargesummarytotalbg.IsVisible = false;
            chargesummarymonthbg.IsVisible = true;
            chargesummaryyearbg.IsVisible = false;

            chargesummarydetails.BindingContext = summarymonth.summary;

            chargesummaryflag = "month";

        }

        void showchargesummaryyear(object sender, EventArgs e)
        {
            if (chargesummaryflag == "year" || summaryyear == null || summaryyear.status != 200) return;

            chargesummarytotalbg.IsVisible = false;
            chargesummarymonthbg.IsVisible = false;
            chargesummaryyearbg.IsVisible = true;

            chargesummarydetails.BindingContext = summaryyear.summary;

            chargesummaryflag = "year";
        }
        /// <summary>
        /// Clears the title before navigating away. OnAppearing sets it back to "YOUR PROFILE" when
        /// the page shows again.
        /// </summary>
        async void OnHelpLabelClicked(object sender, EventArgs e)
        {
            Title = "";
            await Navigation.PushAsync(new HelpPage());
        }
        void OnHistoryLabelClicked(object sender, EventArgs e)
        {
            Title = "";
            AppShell.Current.goToHistory();
        }
        async void ShowStripeModal(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new StripeModal());

            // The login check is repeated after the modal push, so a session ended meanwhile does
            // not lead to reading the user object.
            if (App._loggedin == false) return;

            CheckCardonfile();
        }
        /// <summary>
        /// The card flag controls the balance row, all three top-up rows and the button caption
        /// together. A balance fetch is started only when a card is on file.
        /// </summary>
        void CheckCardonfile()
        {
            if (App._sysanixuser.iscardonfile == true)
            {
                balancestack.IsVisible = true;
                add10stack.IsVisible = true;
                add25stack.IsVisible = true;
                add50stack.IsVisible = true;
                addcardbutton.Text = "UPDATE CREDIT CARD";

                UpdateAccountBalance();
            }
            else
            {
                balancestack.IsVisible = false;
                add10stack.IsVisible = false;
                add25stack.IsVisible = false;
                add50stack.IsVisible = false;
                addcardbutton.Text = "ADD CREDIT CARD";
            }
        }
        /// <summary>
        /// It clears the old text first, so a stale amount is not left showing while the request
        /// runs. It is started without being awaited by CheckCardonfile and after a successful
        /// top-up.
        /// </summary>
        async void UpdateAccountBalance()
        {
            balanceamount.Text = "";

            balancelabel.IsVisible = true;
            balanceamount.IsVisible = true;
            balanceerror.IsVisible = false;

            AccountBalanceAPI balanceapi = new AccountBalanceAPI();
            await balanceapi.GetBalance();

            if (balanceapi.status == 200)
            {
                balanceamount.Text = balanceapi.balance.dollars;
            }
            else if (balanceapi.status == 403)
            {
                // On 403 the top modal page is popped and the balance views are left unchanged.
                await Navigation.PopModalAsync();
                return;
            }
            else
            {
                balancelabel.IsVisible = false;
                balanceamount.IsVisible = false;
                balanceerror.IsVisible = true;
            }
        }
        /// <summary>
        /// Each top-up button passes a fixed amount. addFunds uses that same value both in the
        /// request and to decide which spinner to show.
        /// </summary>
        void On10ButtonClicked(object sender, EventArgs e)
        {
            addFunds(1000);
        }
        void On25ButtonClicked(object sender, EventArgs e)
        {
            addFunds(2500);
        }
        void On50ButtonClicked(object sender, EventArgs e)
        {
            addFunds(5000);
        }

        /// <summary>
        /// All three buttons are disabled for the whole request to prevent a second top-up from
        /// starting in parallel. All three spinners are then stopped, whichever one was started.
        /// </summary>
        async void addFunds(int amount)
        {
            if (!App.Current.CheckInternet())
            {
                await DisplayAlert("Sysanix", "You are not connected to the Internet.", "OK");
                return;
            }

            add10button.IsEnabled = false;
            add25button.IsEnabled = false;
            add50button.IsEnabled = false;

            // Only 1000 and 2500 are matched by value. Any other amount, here 5000, falls through
            // to the 50 spinner.
            if(amount == 1000)
            {
                ai10button.IsRunning = true;
                ai10button.IsVisible = true;
            }
            else if (amount == 2500)
            {
                ai25button.IsRunning = true;
                ai25button.IsVisible = true;
            }
            else
            {
                ai50button.IsRunning = true;
                ai50button.IsVisible = true;
            }

            CardFundObject fundobject = new CardFundObject
            {
                amount = amount
            };

            CardAddFunds addfunds = new CardAddFunds(fundobject);
            int responsecode = await addfunds.SubmitFundRequest();

            ai10button.IsRunning = false;
            ai10button.IsVisible = false;

            ai25button.IsRunning = false;
            ai25button.IsVisible = false;

            ai50button.IsRunning = false;
            ai50button.IsVisible = false;

            if (responsecode == 200)
            {
                await DisplayAlert("Add Funds", "Your Sysanix account has been updated.", "OK");
                // The balance is fetched again rather than calculated locally, so the shown amount
                // comes from the server.
                UpdateAccountBalance();
            }
            else if (responsecode == 403)
            {
                // On 403 the method returns before the buttons are re-enabled.
                return;
            }
            else
            {
                await DisplayAlert("Add Funds", "Oops! Request failed. Please try again.", "OK");
            }

            // Reached on success or on any failure other than 403.
            add10button.IsEnabled = true;
            add25button.IsEnabled = true;
            add50button.IsEnabled = true;
        }

        async void ShowProfileModal(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new ProfileModal());

            if (App._loggedin == false) return;

            UpdateUserName();
        }

        void UpdateUserName()
        {
            username.Text = App._sysanixuser.fullname;
            useremail.Text = App._sysanixuser.email;
        }

        async void ShowPasswordModal(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new PasswordModal());
        }

        /// <summary>
        /// It asks for confirmation before disabling the button. A "No" leaves the button and the
        /// subscription untouched.
        /// </summary>
        async void CancelSubscription(object sender, EventArgs e)
        {
            if (!App.Current.CheckInternet())
            {
                await DisplayAlert("Sysanix", "You are not connected to the Internet.", "OK");
                return;
            }

            bool answer = await DisplayAlert("Are you sure?", "This will cancel your Sysanix Subscription.", "Yes", "No");
            if (answer == false) return;

            cancelsubscriptionbutton.IsEnabled = false;

            SubscriptionStopAPI subscriptionapi = new SubscriptionStopAPI();

            int responsecode = await subscriptionapi.StopSubscription();
            
            if (responsecode == 200)
            {
                // On success the whole subscription section is hidden, matching what
                // UpdateSubscriptionButton shows when issubscribed is false.
                subscriptionstack.IsVisible = false;
                cancelsubscriptionbutton.IsEnabled = true;
                await DisplayAlert("Sysanix", "Your subscription has been canceled.", "OK");
            }
            else if (responsecode == 403)
            {
                // On 403 the button stays disabled and no message is shown.
                return;
            }
            else
            {
                cancelsubscriptionbutton.IsEnabled = true;
                await DisplayAlert("Sysanix", "We were unable to cancel your subscription. Please try again.", "OK");
            }
        }

        void UpdateSubscriptionButton()
        {
            if (App._sysanixuser.issubscribed)
            {
                subscriptionstack.IsVisible = true;
            }
            else
            {
                subscriptionstack.IsVisible = false;
            }
        }

        void OnLogoutButtonClicked(object sender, EventArgs e)
        {
            App.Current.SysanixLogout(true);
        }

        async void ShowRFIDmodal(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new RFIDmodal());

            if (App._loggedin == false) return;

            UpdateRFIDlist();
        }

        /// <summary>
        /// The button's StyleId carries "rawrfid/id", set in UpdateRFIDlist. For example, "AB12/7"
        /// splits into rfid[0] = "AB12", which is used for messages and the rfidlist key, and
        /// rfid[1] = "7", which is sent to DeleteRFIDapi.
        /// </summary>
        async void DeleteRFIDentry(object sender, EventArgs e)
        {
            Button deletebutton = (Button)sender;

            string[] rfid = deletebutton.StyleId.Split('/');

            bool answer = await DisplayAlert("Are you sure?", "This will delete Token " + rfid[0] + ".", "Yes", "No");
            if (answer == false) return;

            DeleteRFIDapi deleteapi = new DeleteRFIDapi(rfid[1]);

            int responsecode = await deleteapi.DeleteRFID();

            //Succesfull delete
            if (responsecode == 200)
            {
                // Only the on-screen row is removed here. rfidlist and App._rfidlist keep their
                // entries until the next UpdateRFIDlist.
                rfidtokens.Children.Remove(rfidlist[rfid[0]]); // remove the template from view

                await DisplayAlert("Sysanix", "Token " + rfid[0] + " has been deleted.", "OK");
            }
            else if (responsecode == 403)
            {
                return;
            }
            else //Request Rejected
            {
                await DisplayAlert("Sysanix", "Token " + rfid[0] + " was not deleted. Please try again", "OK");
            }

        }

        /// <summary>
        /// The view and the lookup are rebuilt from App._rfidlist, with one Grid per token. If the
        /// list is null, the section is left empty.
        /// </summary>
        void UpdateRFIDlist()
        {
            rfidtokens.Children.Clear(); //Remove the existing list, if any

            rfidlist = new Dictionary<string, Grid>();

            //Template
            Thickness margin = rfidbutton.Margin;
            // Thickness is a struct, so changing Bottom alters only this copy and not rfidbutton's
            // own margin.
            margin.Bottom = 10;

            // A single column definition and a single row definition are created here and added to
            // every token grid.
            ColumnDefinition templatecolbox = new ColumnDefinition
            {
                Width = new GridLength(50, GridUnitType.Absolute)
            };

            RowDefinition rowbox = new RowDefinition
            {
                Height = new GridLength(50, GridUnitType.Absolute)
            };

            if (App._rfidlist != null)
            {
                foreach (RFIDObject rfidentry in App._rfidlist)
                {
                    // Column 0 uses the default star width and takes the remaining space of the
                    // 300-wide grid. Column 1, added below, is fixed at 50 for the delete button.
                    Grid grid = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                        WidthRequest = 300,
                        Margin = margin,
                        HorizontalOptions = LayoutOptions.Center,
                        ColumnDefinitions = {
                            new ColumnDefinition()
                        }
                    };

                    grid.RowDefinitions.Add(rowbox);
                    grid.ColumnDefinitions.Add(templatecolbox);

                    BoxView boxview = new BoxView
                    {
                        HeightRequest = 50,
                        BackgroundColor = Color.FromHex("#F1F2F5"),
                        CornerRadius = 8
                    };

                    // The rounded box spans both columns and serves as the row's background behind
                    // the label and the button.
                    grid.Children.Add(boxview);
                    Grid.SetColumnSpan(boxview, 2);

                    Label tokenlabel = new Label
                    {
                        Text = rfidentry.rawrfid,
                        FontFamily = "RobotoBlack",
                        FontSize = 18,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center
                    };

                    // With no position given, the label goes to row 0, column 0.
                    grid.Children.Add(tokenlabel);

                    //Delete button
                    Button deletebutton = new Button
                    {
                        Text = "X",
                        StyleId = rfidentry.rawrfid + "/" + rfidentry.id,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        Style = (Style)App.Current.Resources["ButtonDelete"]
                    };

                    // Every delete button shares this one handler, which tells rows apart only by
                    // StyleId.
                    deletebutton.Clicked += DeleteRFIDentry;

                    grid.Children.Add(deletebutton, 1, 0);

                    // The grid is stored under its rawrfid before it is added, so a later delete
                    // can look it up by the text shown in the row.
                    rfidlist[rfidentry.rawrfid] = grid;

                    rfidtokens.Children.Add(rfidlist[rfidentry.rawrfid]);
                }
            }
        }
    }
}
