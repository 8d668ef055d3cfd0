/*
 * Fills this resource dictionary from its XAML via InitializeComponent.
 */
using Xamarin.Forms;

namespace Sysanix.Styles
{
    public partial class Grids : ResourceDictionary
    {
        public Grids()
        {
            InitializeComponent();
        }
    }
}
