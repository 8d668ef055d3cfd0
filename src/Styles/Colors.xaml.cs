/*
 * Resource dictionary filled from its paired XAML file on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sysanix.Styles
{
    [XamlFilePath("Styles/Colors.xaml")]
    public partial class Colors : ResourceDictionary
    {
        public Colors()
        {
            // Loads the XAML entries; without this the dictionary stays empty.
            InitializeComponent();
        }
    }
}
