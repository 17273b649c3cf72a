/*
 * Keeps the signed-in user's name, display name, record number and role as static state that every
 * caller shares. It also holds the app version and reads the phone's maker, model, platform and OS
 * version from MAUI device info. The setters are public and nothing here resets the values, so
 * each value stays until a caller overwrites it.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace norvinia.Model
{
    public static class AppUser
    {
        /// <summary>
        /// The Role values the server gives an administrator and a supervisor; any other value is
        /// a plain employee.
        /// </summary>
        public static class RoleValue
        {
            public const int Administrator = 1;
            public const int Supervisor = 2;
        }

        public static string User { get; set; } = "";
        public static string DisplayName { get; set; } = "";
        public static string RecNo { get; set; } = "";
        /// <summary>
        /// Starts at 0, which matches neither RoleValue constant, so a user whose role was never
        /// set counts as a plain employee.
        /// </summary>
        public static int Role { get; set; } = 0;
        public static string AppVersion { get; set; } = AppInfo.Current.VersionString;

        public static string PhoneManufacturer() { return DeviceInfo.Current.Manufacturer; }

        public static string PhoneModel() { return DeviceInfo.Current.Model; }

        /// <summary>
        /// Every platform other than Android and iOS yields "Unknown".
        /// </summary>
        public static string PhoneOS() { return DeviceInfo.Current.Platform == DevicePlatform.Android ? "Android" : DeviceInfo.Current.Platform == DevicePlatform.iOS ? "iOS" : "Unknown"; }

        public static string PhoneOSVersion() { return DeviceInfo.Current.VersionString; }
    }
}
