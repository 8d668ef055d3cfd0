namespace Sysanix
{
    // implemented by the phone platform, registered with DependencyService
    public interface INotificationManager
    {
        /// <summary>
        /// Called once from the App constructor.
        /// </summary>
        void Initialize();
        void ScheduleNotification(string title, string message);
    }
}
