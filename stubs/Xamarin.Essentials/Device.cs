// Stand-in for Xamarin.Essentials Connectivity, DeviceInfo, DeviceDisplay and Launcher: a physical Android phone.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { None, Internet }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => Environment.GetEnvironmentVariable("SYSANIX_NETWORK") == "none" ? NetworkAccess.None : NetworkAccess.Internet;
    }

    public enum DeviceType { Physical, Virtual }

    public class DevicePlatform
    {
        public static readonly DevicePlatform Android = new DevicePlatform();
        public static readonly DevicePlatform iOS = new DevicePlatform();
    }

    public static class DeviceInfo
    {
        public static DeviceType DeviceType => DeviceType.Physical;
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public class DisplayInfo
    {
        public double Density { get; set; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo { Density = 2.6 };
    }

    public static class Launcher
    {
        /// <summary>
        /// Only prints the address; Xamarin.Essentials opens it in the browser or in the app that
        /// handles it.
        /// </summary>
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine("Browser opens " + uri);
            return Task.CompletedTask;
        }
    }
}
