/*
 * Exercises the SDK's ad and payment calls against the local backend once Stage has set it up. The
 * tests check both the answers passed back and the requests the backend recorded. Ad tests cover
 * the backend ad calls, finding an advertised app by a folder beside this app's, and the URLs and
 * bridge events of the three web view ad models. The payment test walks a Store order through
 * apply, refused fulfilment, accepted fulfilment and cancellation.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using SeldaLor.Backend;
using SeldaLor.Bubble;
using SeldaLor.Models;
using SeldaLor.Services.Apis;
using SeldaLor.Services.Core.Transport;
using SeldaLor.ViewModels;
using Windows.Storage;
using Windows.UI.Xaml.Controls;
using Xunit;

namespace SeldaLor.Tests
{
    public class AdPaymentTests
    {
        /// <summary>
        /// Two directory levels above this app's local folder. The tests create
        /// '&lt;name&gt;/LocalState' folders here so that another app's data folder appears beside
        /// this one for the code that checks whether an advertised app is installed.
        /// </summary>
        private static string Packages => Path.GetDirectoryName(Path.GetDirectoryName(ApplicationData.Current.LocalFolder.Path));

        [Fact]
        public async Task AdCallsReturnTheBackendsAnswer()
        {
            await Stage.ReadyAsync();
            var api = new MAd();
            // The ad's details come back as an XElement in Tag. Its Pfn element names the
            // advertised app's folder, which is used further down.
            var ad = (XElement)(await api.GetAdAsync("place-1", true)).Tag;
            Assert.Equal("ad-1", ad.Element("Id").Value);
            Assert.NotNull(ad.Element("Image"));
            Assert.Equal(404, (await api.GetAdAsync("place-9", false)).ErrorCode);
            Assert.True((await api.ReportShowAdAsync("place-1", "ad-1", "res-ad-1")).ReturnValue);
            Assert.Equal(404, (await api.ReportShowAdAsync("place-1", "ad-2", "res-ad-2")).ErrorCode);
            Assert.True((await api.ReportClickAdAsync("place-1", "ad-1", ad.Element("Pfn").Value, "res-ad-1", "http://exit.example")).ReturnValue);
            // The click report sends an 'installed' form field. It is '0' here because no folder
            // named after the ad's Pfn exists yet beside this app.
            Assert.Equal("0", BackendServer.Received.Last(r => r.Path == "ad/click").Form["installed"]);
            // Creating that folder makes the next click report send '1', so the check is repeated
            // for each click report.
            Directory.CreateDirectory(Path.Combine(Packages, ad.Element("Pfn").Value, "LocalState"));
            await api.ReportClickAdAsync("place-1", "ad-1", ad.Element("Pfn").Value, "res-ad-1", "http://exit.example");
            Assert.Equal("1", BackendServer.Received.Last(r => r.Path == "ad/click").Form["installed"]);
            Assert.Equal(404, (await api.ReportClickAdAsync("place-9", "ad-1", "pfn", "res-ad-1", "")).ErrorCode);
        }

        [Fact]
        public async Task AdTaskFindsTheAppsFolderBesideThisApp()
        {
            await Stage.ReadyAsync();
            var id = Guid.NewGuid();
            // The folder name is the GUID in braces and upper case, as in
            // '{0F8FAD5B-D9CB-469F-A165-70867728950E}'. The task gets the plain hyphenated form,
            // so Check has to find the folder despite the different format.
            Directory.CreateDirectory(Path.Combine(Packages, id.ToString("B").ToUpper(), "LocalState"));
            Assert.True(new MAdTsk("task-1", id.ToString()).Check());
            Assert.False(new MAdTsk("task-2", "Sample.Game_absent").Check());
        }

        [Fact]
        public async Task UniversalAdSignsItsUrlRaisesBridgeEventsAndClosesOnAdBreakDone()
        {
            await Stage.ReadyAsync();
            Assert.Equal(100, Stage.UniversalAdBeforeSetup);
            var webView = new WebView();
            var vm = new UniversalGoogleAdViewModel();
            var tcs = new TaskCompletionSource<DefaultResult>();
            var loaded = false;
            var events = new System.Collections.Generic.List<Method>();
            vm.Init(webView, new GameAdRequestCommand { AdUnitId = "place-1", ChannelId = "channel-1", AdType = AdType.Reward, Tag = "boss fight", IsTest = true }, tcs, () => loaded = true, e => events.Add(e.Method));
            // Splits the query into name/value pairs and unescapes each value, so 'ad_tag' reads
            // 'boss fight' again.
            var query = new Uri(vm.Url).Query.TrimStart('?').Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));
            // Only these five parameters are signed. The sign parameter must equal MTransport.Sign
            // over them with the app key, so changing the signed set or any of their values fails
            // the comparison below.
            var signed = new[] { "advertplace_key", "google_channel_id", "ad_type", "ad_tag", "token" }.ToDictionary(k => k, k => query[k]);
            Assert.Equal("reward", query["ad_type"]);
            Assert.Equal(MTransport.Sign(Stage.AppKey, signed), query["sign"]);
            Assert.Equal("on", query["test"]);

            // The ad page wires the web view to the view model and loads the url.
            webView.NavigationStarting += vm.OnNavigationStarting;
            webView.NavigationCompleted += vm.OnNavigationCompleted;
            // Navigating runs the two handlers wired above, and the loaded callback given to Init
            // has run by the time Navigate returns.
            webView.Navigate(new Uri(vm.Url));
            Assert.True(loaded);
            // The view model registers an Exchanger under 'external' for the page script, and
            // Notify feeds it events by name. An unknown name is dropped, and beforeAd is reported
            // without finishing the ad.
            var exchanger = (Exchanger)webView.AllowedObjects["external"];
            exchanger.Notify("beforeAd", "{}");
            exchanger.Notify("noSuchEvent", "{}");
            Assert.False(tcs.Task.IsCompleted);
            // adBreakDone completes the task with success. The event callback has then seen only
            // the two known events, in order, and the web view has been sent to about:blank.
            exchanger.Notify("adBreakDone", "{}");
            Assert.True((await tcs.Task).ReturnValue);
            Assert.Equal(new[] { Method.BeforeAd, Method.AdBreakDone }, events);
            Assert.Equal("about:blank", webView.Source.ToString());

            tcs = new TaskCompletionSource<DefaultResult>();
            // Without a channel id, Init completes the task itself with error code 8192.
            new UniversalGoogleAdViewModel().Init(new WebView(), new GameAdRequestCommand { AdUnitId = "place-1" }, tcs, null, null);
            Assert.Equal(8192, (await tcs.Task).ErrorCode);
        }

        [Fact]
        public async Task ContentAndGameAdsBuildTheirUrlsAndRefuseEmptyCodes()
        {
            await Stage.ReadyAsync();
            Assert.Equal(100, Stage.ContentAdBeforeSetup);
            Assert.Equal(100, Stage.GameAdBeforeSetup);
            var content = new GoogleContentAdViewModel();
            content.Init(new WebView(), "http://ads.example", "client-1", "slot-1", new TaskCompletionSource<DefaultResult>(), new AdOptions { Width = 300, Height = 250 }, null);
            // The content URL is the base address plus '/MgGoogleAd.html', followed by width,
            // height, slot and client as query parameters in that order.
            Assert.Equal("http://ads.example/MgGoogleAd.html?width=300&height=250&data_ad_slot=slot-1&data_ad_client=client-1", content.Url);
            var game = new GoogleGameAdViewModel();
            game.Init(new WebView(), "a b/c", new TaskCompletionSource<DefaultResult>(), new GameAdOptions(), null);
            // The game ad code is form-encoded onto GoogleAdUri: 'a b/c' becomes 'a+b%2Fc', with
            // the space turned into '+' and the slash into '%2F'.
            Assert.Equal(ApplicationManagerClass.AppInfo.GoogleAdUri + "a+b%2Fc", game.Url);

            var tcs = new TaskCompletionSource<DefaultResult>();
            // An empty slot here, or an empty code below, completes the task with 8192 instead of
            // building a URL.
            new GoogleContentAdViewModel().Init(new WebView(), "http://ads.example", "client-1", "", tcs, new AdOptions(), null);
            Assert.Equal(8192, (await tcs.Task).ErrorCode);
            tcs = new TaskCompletionSource<DefaultResult>();
            new GoogleGameAdViewModel().Init(new WebView(), "", tcs, new GameAdOptions(), null);
            Assert.Equal(8192, (await tcs.Task).ErrorCode);
        }

        [Fact]
        public async Task PaymentCallsReturnTheBackendsAnswerAndPurchasesStayUnpaid()
        {
            await Stage.ReadyAsync();
            // The asset and payment calls below run as the signed-in player1.
            Assert.True((await new MAuthentication().SignInAsync("player1", "secret1")).ReturnValue);
            var api = new MAsset();
            Assert.Equal(0.99m, ((PayChannelInfo)(await api.GetPayChannelAsync("coins.100")).Tag).Price);
            Assert.Equal(404, (await api.GetPayChannelAsync("coins.999")).ErrorCode);
            Assert.True((await api.UpdateAssetsAsync()).ReturnValue);
            // UpdateAssetsAsync fills UserManagerClass.UserInfo.AssetsList. Using an asset removes
            // it from that list, and using the same id a second time returns error code 3.
            var asset = UserManagerClass.UserInfo.AssetsList.First();
            Assert.True((await api.UseAssetAsync(asset.Id)).ReturnValue);
            Assert.DoesNotContain(asset, UserManagerClass.UserInfo.AssetsList);
            Assert.Equal(3, (await api.UseAssetAsync(asset.Id)).ErrorCode);

            Assert.Equal(404, (await api.ApplyMsPayAsync("coins.999", "buy", "cb-1")).ErrorCode);
            // Apply returns the order in Tag, and the test gives it a fresh Store transaction id.
            // Until the backend counts that transaction as paid, fulfilment answers 402; with a
            // changed SecretKey it answers 403.
            var order = (MsPayInfo)(await api.ApplyMsPayAsync("coins.100", "buy", "cb-1")).Tag;
            order.TransactionId = Guid.NewGuid().ToString("N");
            Assert.Equal(402, (await api.FulfillMsPayAsync(order)).ErrorCode);
            var secret = order.SecretKey;
            order.SecretKey = "wrong";
            Assert.Equal(403, (await api.FulfillMsPayAsync(order)).ErrorCode);
            order.SecretKey = secret;
            // Only a test marks a Store transaction as paid.
            BackendServer.PaidTransactions[order.TransactionId] = true;
            Assert.True((await api.FulfillMsPayAsync(order)).ReturnValue);
            // A fresh UpdateAssetsAsync then shows the granted '100 coins' asset.
            await api.UpdateAssetsAsync();
            Assert.Contains(UserManagerClass.UserInfo.AssetsList, a => a.Name == "100 coins");

            var cancelled = (MsPayInfo)(await api.ApplyMsPayAsync("coins.100", "buy", "cb-2")).Tag;
            // After an order is cancelled, a later fulfilment of it answers 409.
            Assert.True((await api.CancelMsPayAsync(cancelled, "Canceled")).ReturnValue);
            Assert.Equal(409, (await api.FulfillMsPayAsync(cancelled)).ErrorCode);
        }
    }
}
