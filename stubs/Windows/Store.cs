// Stands in for the Windows Runtime API Windows.Services.Store and Windows.ApplicationModel.Store:
// the Store's request helper and the app's purchase campaign id. It is no Store: a rating request
// (kind 16) is answered as a review the user has submitted, any other request kind is refused, and
// the campaign id is the STORE_CAMPAIGN_ID environment setting (none unless set).
using System;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Services.Store
{
    public sealed class StoreContext
    {
        private static readonly StoreContext Default = new StoreContext();

        private StoreContext()
        {
        }

        public static StoreContext GetDefault() => Default;
    }

    public sealed class StoreSendRequestResult
    {
        public Exception ExtendedError { get; internal set; }

        public string Response { get; internal set; }
    }

    public static class StoreRequestHelper
    {
        private const uint RateAndReview = 16;

        public static IAsyncOperation<StoreSendRequestResult> SendRequestAsync(StoreContext context, uint requestKind, string parametersAsJson)
        {
            var result = requestKind == RateAndReview
                ? new StoreSendRequestResult { Response = "{\"status\":\"success\"}" }
                : new StoreSendRequestResult { ExtendedError = new NotSupportedException($"Store request kind {requestKind} is not supported.") };
            return Task.FromResult(result).AsAsyncOperation();
        }
    }
}

namespace Windows.ApplicationModel.Store
{
    public static class CurrentApp
    {
        public static IAsyncOperation<string> GetAppPurchaseCampaignIdAsync()
        {
            return Task.FromResult(Environment.GetEnvironmentVariable("STORE_CAMPAIGN_ID") ?? string.Empty).AsAsyncOperation();
        }
    }
}
