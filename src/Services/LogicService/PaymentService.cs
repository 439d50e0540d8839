/*
 * Wraps the payment and asset server calls: each public async method builds an MTransport with a
 * target path or URL and its parameters, names a parse command, and awaits RequestAsync. The
 * constructor registers each command name against a private parser, and each parser turns the XML
 * response string into a Result. The asset parsers also rewrite the shared UserInfo.AssetsList.
 * For MsPay, ParseApplyMsPay puts an MsPayInfo into Result.Tag, and FulfillMsPayAsync and
 * CancelMsPayAsync take an MsPayInfo and post to its NotifyUrl with a hand-built signature.
 */
using SeldaLor.Models;
using SeldaLor.Services.Apis;
using SeldaLor.Services.Core;
using SeldaLor.Services.Core.Common;
using SeldaLor.Services.Core.Transport;
using SeldaLor.Utilities;
using SeldaLor.Utilities.DeviceInfo;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace SeldaLor.Services.LogicService
{
    internal class PaymentService : MService
    {
        private const string PAYCHANNEL = "PAYCHANNEL";
        private const string UPDATEASSETS = "UPDATEASSETS";
        private const string USEASSET = "USEASSET";
        private const string APPLYMSPAY = "APPLYMSPAY";
        /// <summary>
        /// The string value is spelled differently from the constant name; the registration and
        /// FulfillMsPayAsync both use the constant, so the two still match.
        /// </summary>
        private const string FULFILLMSPAY = "FULFILMSPAY";
        private const string CANCELMSPAY = "CANCELMSPAY";

        public PaymentService()
        {
            // Each ParseCommand set in the request methods below must be one of these registered
            // names. Fulfil and cancel share ParseResult because both responses deserialize as
            // PayResult.
            RegisterCommand(PAYCHANNEL, ParsePayChannel);
            RegisterCommand(UPDATEASSETS, ParseUpdateAssets);
            RegisterCommand(USEASSET, ParseUseAssetResult);
            RegisterCommand(APPLYMSPAY, ParseApplyMsPay);
            RegisterCommand(FULFILLMSPAY, ParseResult);
            RegisterCommand(CANCELMSPAY, ParseResult);
        }

        #region 获取支付渠道

        /// <summary>
        /// 获取支付渠道
        /// </summary>
        /// <param name="sender">来源接口</param>
        /// <param name="goodsKey">商品Key</param>
        /// <returns>支付方式</returns>
        public async Task<Result> GetPayChannelAsync(MAsset sender, string goodsKey)
        {
            // Like every request in this class, the transport is created, its fields and
            // parameters are filled, token and sign are added last, and then it is sent.
            var transport = MTransport.Create(this, MTransportType.Normal);
            transport.Sender = sender;
            transport.ParseCommand = PAYCHANNEL;

            transport.Path = "store/getGoodsPay";
            transport.Parameters.Add("goodskey", goodsKey);
            transport.Parameters.Add("region", Info.Region);
            transport.Parameters.Add("language", Info.UiLanguage);
            transport.Parameters.Add("flag", Info.StoreIma);

            // All request parameters are added before these two calls, so they are in place when
            // the token and sign are added.
            transport.TryAddTokenParameter();
            transport.TryAddSignParameter();

            var result = await transport.RequestAsync();
            return result;
        }

        /// <summary>
        /// Returns a Result whose Tag holds the deserialized PayChannelInfo. Tag stays unset when
        /// the body is empty or is not a string.
        /// </summary>
        private Result ParsePayChannel(MTransport transport, object target)
        {
            var result = new Result();
            var t = target as string;
            if (!string.IsNullOrEmpty(t))
            {
                // XmlSerializer.Deserialize throws InvalidOperationException on malformed XML, and
                // nothing here catches it, so it reaches the caller.
                XmlSerializer xml = new XmlSerializer(typeof(PayChannelInfo));
                using (var ms = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(t)))
                {
                    var payChannel = xml.Deserialize(ms) as PayChannelInfo;
                    // The as cast yields null when the root does not map to PayChannelInfo, and in
                    // that case Tag is left unset.
                    if (payChannel != null)
                    {
                        result.Tag = payChannel;
                    }
                }
            }

            return result;
        }
        #endregion

        #region 更新用户资产列表

        /// <summary>
        /// 更新用户资产列表
        /// </summary>
        /// <param name="sender">来源接口</param>
        /// <returns>更新结果</returns>
        public async Task<Result> UpdateAssetsAsync(MAsset sender)
        {
            var transport = MTransport.Create(this, MTransportType.Normal);
            transport.Sender = sender;
            transport.ParseCommand = UPDATEASSETS;
            transport.Path = "assets";

            transport.TryAddTokenParameter();
            transport.TryAddSignParameter();

            var result = await transport.RequestAsync();
            return result;
        }

        /// <summary>
        /// The returned Result carries no data. The effect is on UserInfo.AssetsList.
        /// </summary>
        private Result ParseUpdateAssets(MTransport transport, object target)
        {
            var result = new Result();
            var t = target as string;
            if (!string.IsNullOrEmpty(t))
            {
                XmlSerializer xml = new XmlSerializer(typeof(AssetList));
                using (var ms = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(t)))
                {
                    var assets = xml.Deserialize(ms) as AssetList;
                    // The whole list is replaced with a fresh copy. If the response has no Assets
                    // element, the previous list is kept unchanged.
                    if (assets != null && assets.Assets != null)
                    {
                        UserInfo.AssetsList = assets.Assets.ToList();
                    }
                }
            }
            return result;
        }

        #endregion

        #region 使用/领取资产

        /// <summary>
        /// 使用资产
        /// </summary>
        /// <param name="sender">来源接口</param>
        /// <param name="assetId">资产Id</param>
        /// <returns></returns>
        public async Task<Result> UseAssetAsync(MAsset sender, string assetId)
        {
            var transport = MTransport.Create(this, MTransportType.Normal);
            transport.Sender = sender;
            transport.ParseCommand = USEASSET;
            transport.Path = "asset/use";
            transport.Parameters.Add("assetid", assetId);

            transport.TryAddTokenParameter();
            transport.TryAddSignParameter();

            var result = await transport.RequestAsync();
            return result;
        }

        /// <summary>
        /// Sets ErrorCode from the server's answer and drops the used asset from the cached list.
        /// </summary>
        private Result ParseUseAssetResult(MTransport transport, object target)
        {
            var result = new Result();
            var t = target as string;
            if (!string.IsNullOrEmpty(t))
            {
                XmlSerializer xml = new XmlSerializer(typeof(UseAssetResult));
                using (var ms = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(t)))
                {
                    var useResult = xml.Deserialize(ms) as UseAssetResult;
                    if (useResult != null)
                    {
                        // The comparison ignores case, so "True" or "true" give 0, while "false"
                        // or any other text gives 3.
                        result.ErrorCode = useResult.Result.ToLower() == "true" ? 0 : 3;

                        string assetId;
                        // The parser receives the same transport that made the request, so it
                        // reads the asset id back from that request's parameters rather than from
                        // the response.
                        if (transport.Parameters.TryGetValue("assetid", out assetId))
                        {
                            // Only the first entry with a matching Id is removed. Whether it is
                            // removed does not depend on ErrorCode. If AssetsList is null, the ?.
                            // makes asset null and nothing happens.
                            var asset = UserInfo.AssetsList?.FirstOrDefault(item => item.Id == assetId);
                            if (asset != null)
                            {
                                UserInfo.AssetsList.Remove(asset);
                            }
                        }
                    }
                }
            }

            return result;
        }

        #endregion

        #region MsPay

        /// <summary>
        /// 申请支付
        /// </summary>
        /// <param name="sender">请求来源</param>
        /// <param name="goodsKey">商品Key</param>
        /// <param name="comment">申请说明</param>
        /// <param name="callbackId">回调Id</param>
        /// <returns></returns>
        public async Task<Result> ApplyMsPayAsync(MAsset sender, string goodsKey, string comment, string callbackId)
        {
            var transport = MTransport.Create(this, MTransportType.Normal);
            transport.Sender = sender;
            transport.ParseCommand = APPLYMSPAY;
            // The payment URL comes from app settings when it is configured. Otherwise the
            // transport keeps whatever Url it received from Create.
            if (AppSettings.AppInfo != null && AppSettings.AppInfo.Payment != null)
            {
                transport.Url = AppSettings.AppInfo.Payment.Url;
            }
            transport.Parameters.Add("comment", comment);
            transport.Parameters.Add("callback", callbackId);
            transport.Parameters.Add("goodskey", goodsKey);
            // Each request buys exactly one unit, and paymentType and paymentCode are fixed
            // values.
            transport.Parameters.Add("goodsNum", "1");
            transport.Parameters.Add("paymentType", "S");
            transport.Parameters.Add("paymentCode", "microsoft");

            transport.TryAddTokenParameter();
            transport.TryAddSignParameter();

            var result = await transport.RequestAsync();
            return result;
        }

        /// <summary>
        /// Puts the deserialized MsPayInfo into Result.Tag. A caller can pass that object to
        /// FulfillMsPayAsync or CancelMsPayAsync.
        /// </summary>
        private Result ParseApplyMsPay(MTransport transport, object target)
        {
            var result = new Result();
            var t = target as string;
            if (!string.IsNullOrEmpty(t))
            {
                XmlSerializer xml = new XmlSerializer(typeof(MsPayInfo));
                using (var ms = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(t)))
                {
                    var applyResult = xml.Deserialize(ms) as MsPayInfo;
                    if (applyResult != null)
                    {
                        result.Tag = applyResult;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 兑换支付
        /// </summary>
        /// <param name="sender">请求来源</param>
        /// <param name="info">支付信息</param>
        /// <returns></returns>
        public async Task<Result> FulfillMsPayAsync(MAsset sender, MsPayInfo info)
        {
            var transport = MTransport.Create(this, MTransportType.Normal);
            transport.Sender = sender;
            transport.ParseCommand = FULFILLMSPAY;
            // This request goes to the order's own NotifyUrl rather than to a store path.
            transport.Url = info.NotifyUrl;
            transport.Parameters.Add("orderkey", info.OrderKey);
            transport.Parameters.Add("transactionid", info.TransactionId);
            // The invariant culture keeps a dot as the decimal separator, so 6.5 is sent as "6.5"
            // even on a machine whose locale writes "6,5".
            transport.Parameters.Add("amount", info.Amount.ToString(CultureInfo.InvariantCulture));
            transport.Parameters.Add("description", info.Desc);
            transport.Parameters.Add("currencycode", info.CurrencyCode);
            transport.Parameters.Add("status", "Succeeded");
            transport.Parameters.Add("version", "v2");
            // Only the token is added through the helper; the sign parameter is computed by hand
            // below.
            transport.TryAddTokenParameter();

            // The fields are joined with "|" in a fixed order and the whole string is then hashed.
            // For example, Amount 6, CurrencyCode CNY, TransactionId T1 and OrderKey O1 give
            // "microsoft|6|CNY|T1|Succeeded|" followed by the MD5 of SecretKey, then "|O1".
            string content = string.Format("microsoft|{0}|{1}|{2}|Succeeded|{3}|{4}", info.Amount, info.CurrencyCode, info.TransactionId, SecurityHelper.Md5(info.SecretKey), info.OrderKey);
            transport.Parameters.Add("sign", SecurityHelper.Md5(content));

            var result = await transport.RequestAsync();
            return result;
        }

        /// <summary>
        /// 取消支付
        /// </summary>
        /// <param name="sender">请求来源</param>
        /// <param name="info">支付信息记录</param>
        /// <param name="status">取消订单状态</param>
        /// <returns></returns>
        public async Task<Result> CancelMsPayAsync(MAsset sender, MsPayInfo info, string status)
        {
            var transport = MTransport.Create(this, MTransportType.Normal);
            transport.Sender = sender;
            transport.ParseCommand = CANCELMSPAY;
            transport.Url = info.NotifyUrl;
            transport.Parameters.Add("orderkey", info.OrderKey);
            transport.Parameters.Add("transactionid", info.TransactionId);
            transport.Parameters.Add("amount", info.Amount.ToString(CultureInfo.InvariantCulture));
            transport.Parameters.Add("description", info.Desc);
            transport.Parameters.Add("currencycode", info.CurrencyCode);
            // The caller decides the status value. It is sent as a parameter and is also part of
            // the signed string below.
            transport.Parameters.Add("status", status);
            transport.Parameters.Add("version", "v2");
            transport.TryAddTokenParameter();

            // Same layout as the fulfil signature, with the caller's status in the place of the
            // fixed "Succeeded".
            string content = string.Format("microsoft|{0}|{1}|{2}|{3}|{4}|{5}", info.Amount, info.CurrencyCode, info.TransactionId, status, SecurityHelper.Md5(info.SecretKey), info.OrderKey);
            transport.Parameters.Add("sign", SecurityHelper.Md5(content));

            var result = await transport.RequestAsync();
            return result;
        }

        /// <summary>
        /// Handles the responses to both fulfil and cancel.
        /// </summary>
        private Result ParseResult(MTransport transport, object target)
        {
            var result = new Result();
            var t = target as string;
            if (!string.IsNullOrEmpty(t))
            {
                XmlSerializer xml = new XmlSerializer(typeof(PayResult));
                using (var ms = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(t)))
                {
                    var apiResult = xml.Deserialize(ms) as PayResult;
                    if (apiResult != null)
                    {
                        // The comparison with "success" ignores case and gives 0. Any other result
                        // parses ErrCode as an int, so a missing or non-numeric ErrCode throws.
                        // ErrMsg is copied in both cases.
                        result.ErrorCode = apiResult.Result.ToLower() == "success" ? 0 : int.Parse(apiResult.ErrCode);
                        result.ErrorMessage = apiResult.ErrMsg;
                    }
                }
            }
            return result;
        }

        #endregion
    }
}
