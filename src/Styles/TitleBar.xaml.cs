/*
 * Code-behind that loads the resources declared in the TitleBar XAML.
 */
using Xamarin.Forms;

namespace Sysanix.Styles
{
    public partial class TitleBar : ResourceDictionary
    {
        public TitleBar()
        {
            InitializeComponent();
        }
    }
}
