/*
 * Shows one Transaction by making it the page's BindingContext; ClearDetail empties it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sysanix.Models;

namespace Sysanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailPage : ContentPage
    {
        public DetailPage()
        {
            InitializeComponent();
        }

        public Transaction selectedTransaction
        {
            // The cast throws if BindingContext holds anything but a Transaction or null.
            get { return (Transaction)BindingContext; }
            set { BindingContext = value; }
        }

        public void ClearDetail()
        {
            BindingContext = null;
        }
    }
}
