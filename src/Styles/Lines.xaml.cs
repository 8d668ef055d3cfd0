/*
 * Code-behind that loads the resources declared in the Lines XAML.
 */
using Xamarin.Forms;

namespace Sysanix.Styles
{
    public partial class Lines : ResourceDictionary
    {
        public Lines()
        {
            InitializeComponent();
        }
    }
}
