// MAsset names the pay order MsPayOrder; it is MsPayInfo.
global using MsPayOrder = SeldaLor.Models.MsPayInfo;

using System.Xml.Serialization;

namespace SeldaLor.Models
{
    public class PayChannelInfo
    {
        public string GoodsKey { get; set; }

        public decimal Price { get; set; }

        [XmlElement("Channel")]
        public string[] Channels { get; set; }
    }

    public class Asset
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }

    public class AssetList
    {
        [XmlElement("Asset")]
        public Asset[] Assets { get; set; }
    }

    public class UseAssetResult
    {
        public string Result { get; set; }
    }

    /// <summary>
    /// A pay order the backend made for a Store purchase. TransactionId is the Store's, set once the
    /// purchase is made; NotifyUrl takes the fulfill and cancel reports.
    /// </summary>
    public class MsPayInfo
    {
        public string OrderKey { get; set; }

        public string NotifyUrl { get; set; }

        public decimal Amount { get; set; }

        public string Desc { get; set; }

        public string CurrencyCode { get; set; }

        public string SecretKey { get; set; }

        public string TransactionId { get; set; }
    }

    public class PayResult
    {
        public string Result { get; set; }

        public string ErrCode { get; set; }

        public string ErrMsg { get; set; }
    }
}
