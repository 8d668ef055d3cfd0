/*
 * Resizes and restyles ProfilePage elements to fit the page's current height. ScreenSizeChanged
 * first applies an iOS notch margin and a compact style for heights up to iPhonePro. It then picks
 * one height band from an else-if chain and sets header, body and spacer sizes for it. Pages
 * taller than every threshold keep their existing layout values.
 */
using System;
using Xamarin.Forms;

using Sysanix.Controls;

namespace Sysanix.Views
{
    public partial class ProfilePage : ContentPage
    {
        void ScreenSizeChanged(object sender, EventArgs e)
        {
            // This check is separate from the height checks below, so a tall iOS page gets the
            // larger bottom nav margin along with any band settings.
            if (Device.RuntimePlatform == Device.iOS && this.Height > ScreenSizes.iNotch)
            {
                // Thickness is a struct, so the margin is copied, edited and assigned back;
                // assigning to floatingnav.Margin.Bottom directly would not compile.
                Thickness navMargin = floatingnav.Margin;
                navMargin.Bottom = AppConstants.NavMarginNotch;
                floatingnav.Margin = navMargin;
            }
            // This is a standalone if, outside the chain, so every height up to iPhonePro gets the
            // small nav and the compact detail style on top of its band's settings.
            if (this.Height <= ScreenSizes.iPhonePro)
            {
                floatingnav.UseSmallNav();
                latestdate.Style = (Style)this.Resources["RecentDetailSE"];
                latestduration.Style = (Style)this.Resources["RecentDetailSE"];
                latestkwh.Style = (Style)this.Resources["RecentDetailSE"];
                latestamount.Style = (Style)this.Resources["RecentDetailSE"];
            }
            // Bands are tested in the order iPhoneSE, iPhoneSE2, iPhonePlus, iPhonePro, and only
            // the first one whose threshold the height does not exceed runs.
            if (this.Height <= ScreenSizes.iPhoneSE)
            {
                ///////////////////////
                /// HEADER SPACING ///
                /////////////////////

                Thickness headerPadding = headerframe.Padding;
                // The smallest band shrinks the header padding on all four sides, which no other
                // band changes.
                headerPadding.Left = 15;
                headerPadding.Right = 15;
                headerPadding.Top = 20;
                headerPadding.Bottom = 20;
                headerframe.Padding = headerPadding;
                profileicon.WidthRequest = 50;
                profileicon.HeightRequest = 50;
                Thickness iconMargin = profileicon.Margin;
                iconMargin.Bottom = 5;
                profileicon.Margin = iconMargin;
                username.FontSize = 24;
                Thickness emailMargin = useremail.Margin;
                emailMargin.Bottom = 10;
                useremail.Margin = emailMargin;
                Thickness statusMargin = headerstatus.Margin;
                statusMargin.Top = 5;
                statusMargin.Bottom = 0;
                headerstatus.Margin = statusMargin;

                ///////////////////////////////
                /// CHARGING DETAILS SPACING /// 
                ///////////////////////////////
                chargingdetailshead.Style = (Style)this.Resources["SectionHeadSE"];

                // Only the left and right padding change here, so the grid's top and bottom
                // padding stay as they were.
                Thickness detailsPadding = chargingdetailsgrid.Padding;
                detailsPadding.Left = 15;
                detailsPadding.Right = 15;
                chargingdetailsgrid.Padding = detailsPadding;
                Thickness summaryPadding = chargesummarystack.Padding;
                summaryPadding.Left = 30;
                summaryPadding.Right = 30;
                chargesummarystack.Padding = summaryPadding;
                // The spacer height set per band is 145 for SE and SE2, 150 for Plus and 130 for
                // Pro.
                navspacer.HeightRequest = 145;
            }
            else if (this.Height <= ScreenSizes.iPhoneSE2)
            {
                profileicon.WidthRequest = 80;
                profileicon.HeightRequest = 80;
                Thickness iconMargin = profileicon.Margin;
                iconMargin.Bottom = 5;
                profileicon.Margin = iconMargin;
                username.FontSize = 28;
                Thickness emailMargin = useremail.Margin;
                emailMargin.Bottom = 10;
                useremail.Margin = emailMargin;
                Thickness statusMargin = headerstatus.Margin;
                statusMargin.Top = 5;
                statusMargin.Bottom = 0;
                headerstatus.Margin = statusMargin;

                ///////////////////////
                /// BODY SPACING /////
                /////////////////////
                Thickness summaryPadding = chargesummarystack.Padding;
                // Horizontal summary padding grows with the band, from 30 to 50 to 60, and the Pro
                // band leaves it untouched.
                summaryPadding.Left = 50;
                summaryPadding.Right = 50;
                chargesummarystack.Padding = summaryPadding;
                navspacer.HeightRequest = 145;
            }
            else if (this.Height <= ScreenSizes.iPhonePlus)
            {
                ///////////////////////
                /// BODY SPACING /////
                /////////////////////
                Thickness summaryPadding = chargesummarystack.Padding;
                summaryPadding.Left = 60;
                summaryPadding.Right = 60;
                chargesummarystack.Padding = summaryPadding;
                navspacer.HeightRequest = 150;
            }
            else if (this.Height <= ScreenSizes.iPhonePro)
            {
                // BODY SPACING //
                navspacer.HeightRequest = 130;
            }
        }
    }
}
