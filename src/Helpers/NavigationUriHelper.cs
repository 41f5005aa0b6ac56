/*
 * Holds relative route strings for the app's pages, with home at the root path.
 */
namespace Robotics.ConsumerProgramming.Helpers
{
    public static class NavigationUriHelper
    {
        /// <summary>
        /// These are mutable static fields rather than constants, so any code can reassign a route
        /// at runtime.
        /// </summary>
        public static string HomePage = @"/";                                                                 
        public static string LowBatteryPage = @"/lowbattery";                 
        public static string MowerConnectedPage = @"/connected";            
        public static string NoInternetPage = @"/no-internet";                   
        public static string MacUpdateAvailablePage = @"/mac-update-available"; 
        public static string WindowsUpdateAvailablePage = @"/windows-update-available";       
    }
}
