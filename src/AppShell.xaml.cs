/*
 * Switches which page this hidden-tab-bar shell shows by setting the current item of one tab
 * container to the status, scan, charge, history or profile page. With no visible tabs, these
 * methods move between pages, and callers reach them through the static Current property.
 * Selecting the charge page also sends a refreshpage message so subscribers can reload.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sysanix.Views;

namespace Sysanix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Xamarin.Forms.Shell
    {
        public AppShell()
        {
            InitializeComponent();
            
            Shell.SetTabBarIsVisible(this, false);
            Console.WriteLine("Shell: status page");
            shelltab.CurrentItem = statuspage;
           
        }

        /// <summary>
        /// Throws InvalidCastException when the running shell is not an AppShell.
        /// </summary>
        public static AppShell Current => (AppShell)Shell.Current;


        public void goToAppHome()
        {
            Console.WriteLine("shell: goToAppHome");
            // App._chargeactive decides the landing page: an active charge returns to the charge
            // page, otherwise the scan page.
            if (App._chargeactive==true)
            {
                Console.WriteLine("shell: chargepage");
                shelltab.CurrentItem = chargepage;
                MessagingCenter.Send(this, "refreshpage");


            }
            else
            {
                Console.WriteLine("shell: scanpage");
                shelltab.CurrentItem = scan;
            }

        }

        public void goToHistory()
        {
            Console.WriteLine("shell: goto history");
            shelltab.CurrentItem = history;
        }

        public void goToProfile()
        {
            Console.WriteLine("shell: goto profile");
            shelltab.CurrentItem = profile;
        }

        public void goToScanPage()
        {
            Console.WriteLine("shell: goto scanpage");

            shelltab.CurrentItem = scan;
        }

        public void goToChargePage()
        {
            Console.WriteLine("shell: goto chargepage");
            
            shelltab.CurrentItem = chargepage;
            MessagingCenter.Send(this, "refreshpage");
            
        }


        public void goToStatusPage()
        {
            Console.WriteLine("shell: goto statuspage");

            shelltab.CurrentItem = statuspage;

        }

    }
}
