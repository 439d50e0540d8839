/*
 * Forwards payment-channel lookup, asset refresh and use, and the apply, fulfill and cancel steps
 * of an in-store purchase to PaymentService, passing this object as the request context.
 */
using System;
using System.Threading.Tasks;
using SeldaLor.Services.Core;
using Windows.Services.Store;
using SeldaLor.Services.LogicService;
using SeldaLor.Services.Core.Common;
using SeldaLor.Models;

namespace SeldaLor.Services.Apis
{
    internal sealed class MAsset : AsyncObject
    {
        /// <summary>
        /// Host is the only value set here and the class stores nothing else, so every call must
        /// carry all its inputs, such as the MsPayOrder for fulfill and cancel.
        /// </summary>
        public MAsset()
        {
            Host = "api.gameportal.example";
        }

        /// <summary>
        /// Each method awaits with ConfigureAwait(false), so its own continuation does not resume
        /// on the captured synchronization context; the caller's await still decides where the
        /// caller resumes.
        /// </summary>
        public async Task<ApiResult> GetPayChannelAsync(string goodsKey)
        {
            return await MServiceManager.GetService<PaymentService>().GetPayChannelAsync(this, goodsKey).ConfigureAwait(false);
        }

        public async Task<ApiResult> UpdateAssetsAsync()
        {
            return await MServiceManager.GetService<PaymentService>().UpdateAssetsAsync(this).ConfigureAwait(false);
        }

        public async Task<ApiResult> UseAssetAsync(string assetId)
        {
            return await MServiceManager.GetService<PaymentService>().UseAssetAsync(this, assetId).ConfigureAwait(false);
        }

        public async Task<ApiResult> ApplyMsPayAsync(string goodsKey, string comment, string callbackId)
        {
            return await MServiceManager.GetService<PaymentService>().ApplyMsPayAsync(this, goodsKey, comment, callbackId).ConfigureAwait(false);
        }

        public async Task<ApiResult> FulfillMsPayAsync(MsPayOrder info)
        {
            return await MServiceManager.GetService<PaymentService>().FulfillMsPayAsync(this, info).ConfigureAwait(false);
        }

        public async Task<ApiResult> CancelMsPayAsync(MsPayOrder info, string status)
        {
            return await MServiceManager.GetService<PaymentService>().CancelMsPayAsync(this, info, status).ConfigureAwait(false);
        }
    }
}
