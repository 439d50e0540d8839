using System.Collections.Generic;
using System.Xml.Serialization;

namespace SeldaLor.Models
{
    /// <summary>
    /// What the backend answers to setup, read from its ApplicationInfo XML.
    /// </summary>
    public class ApplicationInfo
    {
        public TokenInfo Token { get; set; }

        public ConfigInfo Config { get; set; }

        public ClientInfo Client { get; set; }

        public string GoogleAdUri { get; set; }

        public PaymentInfo Payment { get; set; }

        /// <summary>
        /// Filled by ApplicationManagerClass.InitLanguage for the display language.
        /// </summary>
        [XmlIgnore]
        internal ThirdLoginInfo[] ThirdLoginList { get; set; }

        public class TokenInfo
        {
            public string Id { get; set; }
        }

        public class ConfigInfo
        {
            public AppsFlyerConfig AppsFlyerConfig { get; set; }
        }

        /// <summary>
        /// The client as the backend saw it: its UTC time and address.
        /// </summary>
        public class ClientInfo
        {
            public string Utc { get; set; }

            public string Ip { get; set; }
        }

        public class PaymentInfo
        {
            public string Url { get; set; }
        }
    }

    /// <summary>
    /// The attribution section of the backend's configuration (Open, AppId, DevKey) and the install
    /// report that setup sends when it is open.
    /// </summary>
    public class AppsFlyerConfig
    {
        public bool Open { get; set; }

        public string AppId { get; set; }

        public string DevKey { get; set; }

        public string Timestamp { get; set; }

        public string Ip { get; set; }

        public string Lang { get; set; }

        public string Ua { get; set; }

        public string Os { get; set; }

        public string Type { get; set; }

        public string Counter { get; set; }

        public string Uid { get; set; }

        public string AdvertisingId { get; set; }

        public string Aie { get; set; }

        public string InstallDate { get; set; }

        public string Referrer { get; set; }
    }

    /// <summary>
    /// One entry of the backend's third-party login list.
    /// </summary>
    public class ThirdLoginItem
    {
        public string Id { get; set; }

        public string Icon { get; set; }

        public bool Used { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    internal static class MSAEnums
    {
        /// <summary>
        /// The display languages the SDK offers; zh_TW stands for zh-TW.
        /// </summary>
        public enum LanguageCode
        {
            en,
            zh,
            ru,
            tr,
            es,
            pt,
            de,
            fr,
            ko,
            ja,
            zh_TW,
            id,
            th,
            vi,
            fil,
            hi
        }
    }

    /// <summary>
    /// A user as the backend describes it. Password is given only for a new guest account.
    /// </summary>
    public class UserInfo
    {
        public string Id { get; set; }

        public string Account { get; set; }

        public string Password { get; set; }

        public string Mobile { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// The user's assets, as the last UpdateAssets call listed them.
        /// </summary>
        [XmlIgnore]
        public List<Asset> AssetsList { get; set; }
    }
}
