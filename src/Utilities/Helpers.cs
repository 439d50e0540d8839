using System;
using System.IO;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Windows.ApplicationModel.Store;
using Windows.Storage;

namespace SeldaLor.Utilities
{
    internal static class SecurityHelper
    {
        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 text.
        /// </summary>
        public static string Md5(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }
    }

    internal static class CampaignHelper
    {
        /// <summary>
        /// The Store campaign id the app was acquired through, or empty.
        /// </summary>
        public static async Task<string> GetCidAsync()
        {
            return await CurrentApp.GetAppPurchaseCampaignIdAsync();
        }
    }
}

namespace SeldaLor.Utilities.DeviceInfo
{
    /// <summary>
    /// What the SDK reports about this device and its user.
    /// </summary>
    internal static class Info
    {
        public static string UiLanguage { get; set; } = string.IsNullOrEmpty(CultureInfo.CurrentUICulture.Name) ? "en" : CultureInfo.CurrentUICulture.Name;

        public static string Region => RegionInfo.CurrentRegion.TwoLetterISORegionName;

        public static string StoreIma => "microsoft";

        public static string OsVersion => Environment.OSVersion.VersionString;

        public static string DeviceManufacturer => Environment.MachineName;

        public static string AdvertisingId => string.Empty;

        /// <summary>
        /// A random id made on the first run and kept in local settings.
        /// </summary>
        public static string DeviceId
        {
            get
            {
                var settings = ApplicationData.Current.LocalSettings.Values;
                if (!settings.ContainsKey("DeviceId"))
                {
                    settings.Add("DeviceId", Guid.NewGuid().ToString("N"));
                }
                return (string)settings["DeviceId"];
            }
        }

        /// <summary>
        /// The LocalState folder of the package {0}, beside this app's own package folder.
        /// </summary>
        public static string Win10Local => Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(ApplicationData.Current.LocalFolder.Path)), "{0}", "LocalState");
    }
}
