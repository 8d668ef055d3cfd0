/*
 * Shows a charging summary and a transaction history list, reloading both from web requests each
 * time the page appears for a logged-in user, and fits its layout to the screen height.
 * OnAppearing starts RefreshPage, which checks connectivity, resets the summary, then awaits the
 * summary request and then the history request, showing a busy indicator in between. Tapping a
 * history entry opens a detail page for that transaction. Each size change runs ScreenSizeChanged,
 * which sets margins, the footer height and style resources by height band and platform.
 */
using System;
using Xamarin.Forms;
using Sysanix.Models;

namespace Sysanix.Views
{
    public partial class ChargingActivity : ContentPage
    {
        public ChargingActivity ()
        {
            InitializeComponent();
            SizeChanged += ScreenSizeChanged;
            MessagingCenter.Subscribe<AppShell>(this, "history", (sender) =>
            {
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The refresh runs on every appearance, but only while logged in, so returning to the
            // page reloads both sections.
            if (!App._loggedin)
            {
                return;
            }
            RefreshPage();
        }

        private async void RefreshPage()
        {
            if (!App.Current.CheckInternet())
            {
                ai.IsVisible = false;
                ai.IsRunning = false;
                await DisplayAlert("Sysanix", "You are not connected to the Internet.", "OK");
                return;
            }

            // refresh summary
            summarykwh.Text = "--";
            summaryhours.Text = "--";
            summaryamount.Text = "--";
            summary.IsVisible = true;

            // refresh history
            history.ItemsSource = null;
            ai.IsVisible = true;
            ai.IsRunning = true;
            historyerror.IsVisible = false;

            // The summary is awaited before the history request starts, so the two requests run
            // one after the other, not in parallel.
            TransactionSummaryAPI summaryapi = new TransactionSummaryAPI(30);
            await summaryapi.GetSummary();
            if (summaryapi.status == 200)
            {
                summarykwh.Text = summaryapi.summary.kwh;
                summaryhours.Text = summaryapi.summary.hours;
                summaryamount.Text = summaryapi.summary.amount;
            }
            else if (summaryapi.status == 403)
            {
                // A 403 ends the refresh here, so the history request is never sent.
                return;
            }
            else
            {
                // On any other status the summary block is hidden rather than left showing
                // placeholders.
                summary.IsVisible = false;
            }

            TransactionAPI historyapi = new TransactionAPI();
            await historyapi.GetTransactions();
            ai.IsVisible = false;
            ai.IsRunning = false;
            if (historyapi.status == 200)
            {
                history.ItemsSource = historyapi.transactions;
            }
            else if(historyapi.status == 403)
            {
                return;
            }
            else
            {
                historyerror.IsVisible = true;
            }
        }

		private void TransactionSelected(object sender, EventArgs e)
		{


			// The sender is the tapped Frame, and its BindingContext is the list item, which is
			// expected to be a Transaction.
			var frame = (Frame)sender;
			var dataitem = (Transaction)frame.BindingContext;
			
			DetailPage detailpage = new DetailPage(); // XAML page
			
			// ClearDetail runs before the transaction is assigned, so the new page starts from an
			// empty detail state.
			detailpage.ClearDetail();
			detailpage.selectedTransaction = dataitem;
			
			Shell.Current.Navigation.PushAsync(detailpage, true);

		}

        void ScreenSizeChanged(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Thickness is a struct, so each margin or padding is copied, changed and assigned
                // back; changing the copy alone would not update the view.
                Thickness flexmargin = flexcontainer.Margin;
                if (Height > ScreenSizes.iNotch)
                {
                    flexmargin.Top = AppConstants.FlexMarginNotch;
                    Thickness navmargin = floatingnav.Margin;
                    navmargin.Bottom = AppConstants.NavMarginNotch;
                    floatingnav.Margin = navmargin;
                    listfooter.HeightRequest = 400;
                }
                else
                {
                    flexmargin.Top = AppConstants.FlexMarginiPhone;
                }
                flexcontainer.Margin = flexmargin;
            }

            // This check is separate from the chain below, so every height up to the iPhonePro
            // band gets the small nav as well as its band's layout.
            if (Height <= ScreenSizes.iPhonePro)
            {
                floatingnav.UseSmallNav();
            }

            // Bands are tested from smallest to largest, so each height takes only the first band
            // it fits. For example, a height above iPhoneSE but not above iPhoneSE2 gets a 330
            // footer and the SE detail style.
            if (Height <= ScreenSizes.iPhoneSE)
            {
                pagetitle.FontSize = 24;
                Thickness titlemargin = pagetitle.Margin;
                titlemargin.Bottom = 10;
                pagetitle.Margin = titlemargin;
                Thickness headerpadding = pageheader.Padding;
                headerpadding.Top = 15;
                headerpadding.Bottom = 5;
                pageheader.Padding = headerpadding;
                listfooter.HeightRequest = 310;
                // Page-level style keys are pointed at their SE variants to compact the list
                // entries.
                Resources["EntryContent"] = Resources["EntryContentSE"];
                Resources["EntryContentColumns"] = Resources["EntryContentColumnsSE"];
                Resources["EntryCheckMark"] = Resources["EntryCheckMarkSE"];
                Resources["EntryDetail"] = Resources["EntryDetailSE"];
            }
            else if (Height <= ScreenSizes.iPhoneSE2)
            {
                Thickness titlemargin = pagetitle.Margin;
                titlemargin.Bottom = 10;
                pagetitle.Margin = titlemargin;
                listfooter.HeightRequest = 330;
                Resources["EntryDetail"] = Resources["EntryDetailSE"];
            }
            else if (Height <= ScreenSizes.iPhonePlus)
            {
                listfooter.HeightRequest = 330;
                Resources["EntryDetail"] = Resources["EntryDetailSE"];
            }
            else if (Height <= ScreenSizes.iPhonePro)
            {
                listfooter.HeightRequest = 380;
                Resources["EntryDetail"] = Resources["EntryDetailSE"];
            }
            else
            {
                listfooter.HeightRequest = 385;
            }
            // This runs after the height chain, so on Android the footer height is always 340,
            // whatever band matched.
            if (Device.RuntimePlatform == Device.Android)
            {
                listfooter.HeightRequest = 340;
            }
        }
    }
}
