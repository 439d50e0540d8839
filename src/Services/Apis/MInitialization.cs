/*
 * Registers the app key with the backend and sends the setup reports that follow it: market,
 * campaign id, attribution and the display language's third-party login list.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using SeldaLor.Models;
using SeldaLor.Services.Core;
using SeldaLor.Services.Core.Common;
using SeldaLor.Utilities.DeviceInfo;

namespace SeldaLor.Services.Apis
{
    /// <summary>
    /// The constructor fixes Host, and every method passes this service as sender, so each request
    /// goes to api.gameservice.example. Each answer comes back through the parser registered under
    /// the same path.
    /// </summary>
    internal sealed class MInitialization : MService
    {
        private const string INIT = "init";
        private const string MARKET = "init/market";
        private const string CID = "init/cid";
        private const string APPSFLYER = "init/appsflyer";
        private const string LANGUAGE = "init/language";

        public MInitialization()
        {
            Host = "api.gameservice.example";
            // Storing AppInfo here lets TryAddTokenParameter add its token to each request built
            // after this answer. The init request itself carries a token only when an earlier
            // AppInfo held one.
            RegisterCommand(INIT, (transport, target) =>
            {
                // The token, configuration and urls of the answer serve every later call.
                var info = FromXml<ApplicationInfo>(target);
                ApplicationManagerClass.AppInfo = info;
                return new Result { Tag = info };
            });
            // ParseNone ignores the body and returns success, so for these three calls the HTTP
            // status alone decides the result.
            RegisterCommand(MARKET, ParseNone);
            RegisterCommand(CID, ParseNone);
            RegisterCommand(APPSFLYER, ParseNone);
            // The list's XML root is named ThirdLoginList rather than the serializer's default,
            // and Tag is a List<ThirdLoginItem>.
            RegisterCommand(LANGUAGE, (transport, target) => new Result { Tag = FromXml<List<ThirdLoginItem>>(target, "ThirdLoginList") });
        }

        public Task<Result> InitializeAsync(string appKey)
        {
            // The order of the key/value pairs does not affect the signature, because Sign sorts
            // the keys ordinally. A repeated key would make Dictionary.Add throw.
            return RequestAsync(this, INIT, "appkey", appKey, "deviceid", Info.DeviceId, "language", Info.UiLanguage,
                "region", Info.Region, "counter", ApplicationManagerClass.Counter.ToString(), "installdate", ApplicationManagerClass.InstallDate);
        }

        public Task<Result> InitializeMarketAsync(string appKey)
        {
            return RequestAsync(this, MARKET, "appkey", appKey, "market", Info.StoreIma, "region", Info.Region);
        }

        public Task<Result> InitializeCidAsync(string cid)
        {
            return RequestAsync(this, CID, "cid", cid);
        }

        public Task<Result> InitializeAppsFlyerAsync(string appId, string devKey, AppsFlyerConfig configuration)
        {
            // With default System.Text.Json options, the JSON keeps the property names as
            // declared, such as Open and DevKey.
            return RequestAsync(this, APPSFLYER, "appid", appId, "devkey", devKey, "data", JsonSerializer.Serialize(configuration));
        }

        public Task<Result> InitLanguageAsync()
        {
            return RequestAsync(this, LANGUAGE, "language", Info.UiLanguage);
        }
    }
}
