using Sysanix.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sysanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChargingActivity : ContentPage
    {
    }
}
