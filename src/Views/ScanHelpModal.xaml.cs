/*
 * Code-behind for a modal page that closes itself when its cancel button is clicked, and shrinks
 * its title font and side padding whenever the page height is at or below the ScreenSizes.iPhoneSE
 * threshold.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Sysanix.Views
{
    public partial class ScanHelpModal : ContentPage
    {
        public ScanHelpModal()
        {
            InitializeComponent();
            // Runs the size check on every size change, so the small-screen layout is applied once
            // the page gets its real height.
            SizeChanged += ScreenSizeChanged;
        }
        async void OnCancelButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
        private void ScreenSizeChanged(object sender, EventArgs e)
        {
            if (Height <= ScreenSizes.iPhoneSE)
            {
                modaltitle.FontSize = 24;
                // Thickness is a struct, so the padding is copied, edited and assigned back;
                // setting Left on the property directly would not change the container.
                Thickness padding = flexcontainer.Padding;
                padding.Left = 20;
                padding.Right = 20;
                flexcontainer.Padding = padding;
            }
        }
    }
}
