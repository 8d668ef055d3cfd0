// The start: does the phone platform's part (notifications, background service, screen, alerts) and runs the app.
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Sysanix.Background;

namespace Sysanix.Host
{
    /// <summary>
    /// Start registers this class with DependencyService as the INotificationManager, so code that
    /// resolves that interface gets it; its notifications only go to the console.
    /// </summary>
    public class Phone : INotificationManager
    {
        // the closing button answers an alert, and a prompt is cancelled; a test may answer otherwise
        public static Func<AlertArguments, bool> AnswerAlert;
        public static Func<PromptArguments, string> AnswerPrompt;

        /// <summary>
        /// True while a background timer is alive, so repeated download messages start one timer,
        /// not several.
        /// </summary>
        static bool backgroundrunning;

        public static void Main(string[] args)
        {
            Start();
            Forms.Run();
        }

        /// <summary>
        /// Resets the alert and prompt answers and the background flag before subscribing, so each
        /// run starts from the defaults; the returned App lets a caller drive the app.
        /// </summary>
        public static App Start()
        {
            Forms.Init();
            // SKCanvasView falls back to this screen's width when a view has no size request.
            Forms.ScreenSize = new Size(411, 823);
            AnswerAlert = alert => false;
            AnswerPrompt = prompt => null;
            backgroundrunning = false;

            DependencyService.Register<INotificationManager, Phone>();
            Forms.PageAppearing += page => Console.WriteLine("Page: " + page.GetType().Name + " \"" + page.Title + "\"");
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Phone), Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine("Alert: " + alert.Title + ": " + alert.Message + " [" + alert.Accept + "/" + alert.Cancel + "]");
                // Setting the result ends the await in the page's DisplayAlert; without it the
                // page would wait forever.
                alert.SetResult(AnswerAlert(alert));
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(typeof(Phone), Page.PromptSignalName, (page, prompt) =>
            {
                Console.WriteLine("Prompt: " + prompt.Title + ": " + prompt.Message);
                prompt.SetResult(AnswerPrompt(prompt));
            });
            MessagingCenter.Subscribe<StartBackgroundStation>(typeof(Phone), "Download", message => StartBackground());
            // Both download messages start the same loop; the weak-connection case gets no
            // different timing here.
            MessagingCenter.Subscribe<StartBackgroundStation>(typeof(Phone), "DownloadLarge", message => StartBackground());

            App app = new App();
            app.SendStart();
            return app;
        }

        // the platform's background service: asks the app to check its station every few seconds while it waits
        static void StartBackground()
        {
            if (backgroundrunning) return;
            backgroundrunning = true;
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                // Each tick rereads App._backgroundactive. Once it is false the callback returns
                // false, which stops the timer, and the cleared flag lets a later download message
                // start a new one.
                backgroundrunning = App._backgroundactive;
                if (backgroundrunning) MessagingCenter.Send(new TriggerBackgroundStation(), "CheckStation");
                return backgroundrunning;
            });
        }

        public void Initialize()
        {
        }

        public void ScheduleNotification(string title, string message)
        {
            Console.WriteLine("Notification: " + title + ": " + message);
        }
    }
}
