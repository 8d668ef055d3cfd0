/*
 * Holds shared layout values as public static fields that are not readonly: doubles named for
 * iPhone and Android screen classes, and integer margins for notched and plain iPhone layouts.
 */
namespace Sysanix
{
    public static class ScreenSizes
    { 
        public static double iPhoneSE = 568;
        public static double iPhoneSE2 = 667;
        /// <summary>
        /// iNotch (800) is larger than iPhonePlus (740) and smaller than iPhonePro (812), so these
        /// fields are not listed in ascending order.
        /// </summary>
        public static double iNotch = 800;
        public static double iPhonePlus = 740;
        public static double iPhonePro = 812;
        public static double iPhoneMax = 896;

        public static double AndroidHDPI = 460;
        public static double AndroidPixel = 610;
        public static double AndroidXL = 700;

    }

    public static class AppConstants
    {
        public static int NavMarginNotch = 20;
        public static int TopMarginNotch = 110;
        public static int FlexMarginNotch = 88;

        public static int FlexMarginiPhone = 64;
    }
}
