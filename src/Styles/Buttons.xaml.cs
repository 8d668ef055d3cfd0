/*
 * Resource dictionary whose entries come from its paired XAML markup, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sysanix.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Buttons : ResourceDictionary
    {
        public Buttons()
        {
            // Loads the markup's entries; without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
