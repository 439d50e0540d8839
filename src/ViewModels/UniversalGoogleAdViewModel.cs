/*
 * Builds a signed request address for a game ad and shows it in a WebView. A bridge object lets
 * the page's script send ad events back to the game. Init must run first. It stores the view, the
 * completion source and both callbacks, and it sets Url. The two navigation handlers then react as
 * the bound view loads that address. Close is the single exit. It blanks the view and completes
 * Tcs, and it runs on failed checks, on a failed page load and on AdBreakDone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using SeldaLor.Bubble;
using SeldaLor.Models;
using SeldaLor.Services.Core.Common;
using SeldaLor.Services.Core.Transport;
using SeldaLor.ViewModels.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace SeldaLor.ViewModels
{
    internal class UniversalGoogleAdViewModel : BaseViewModel
    {
        /// <summary>
        /// Receives every event the bridge raises, including the final AdBreakDone, so the game
        /// sees the close event as well.
        /// </summary>
        private Action<FromExchangerArgs> _eventHandler;
        private const string BlankUrl = "about:blank";
        private string _url;

        /// <summary>
        /// Completed through Close. Close uses TrySetResult, so only the first result reaches the
        /// waiting caller and any later Close call is ignored.
        /// </summary>
        public TaskCompletionSource<DefaultResult> Tcs { get; protected set; }
        public Action Behavior { get; protected set; }
        public WebView WebView { get; protected set; }

        public string Url
        {
            get { return _url; }
            set { SetProperty(ref _url, value); }
        }

        public void Init(WebView webView, GameAdRequestCommand command, TaskCompletionSource<DefaultResult> tcs, Action behavior, Action<FromExchangerArgs> eventHandler)
        {
            WebView = webView;
            Tcs = tcs;
            Behavior = behavior;
            _eventHandler = eventHandler;

            // A failed check ends the request at once through Close with an error result, so the
            // caller's task completes without any ad page being loaded.
            if(!Api.SetupCompletedSuccessfully)
            {
                Close(ErrorHandler.MakeErrorResult(100));
                return;
            }

            if (string.IsNullOrEmpty(Api.AppInfo.Token.Id))
            {
                Close(ErrorHandler.MakeErrorResult(100));
                return;
            }

            if(string.IsNullOrEmpty(command.ChannelId))
            {
                Close(ErrorHandler.MakeErrorResult(8192));
                return;
            }

            var urlParameters = new Dictionary<string, string>
            {
                {"advertplace_key", command.AdUnitId},
                {"google_channel_id", command.ChannelId},
                {"ad_type", GetAdTypeString(command.AdType)},
                {"ad_tag", command.Tag},
                {"token", Api.AppInfo.Token.Id}
            };

            // The signature covers only the five parameters above. The sign entry itself and the
            // optional test flag are added afterwards and are not part of it.
            var signature = MTransport.Sign(Api.AppKey, urlParameters);
            urlParameters.Add("sign", signature);

            if(command.IsTest)
            {
                urlParameters.Add("test", "on");
            }

            Url = BuildUrl(urlParameters);
        }

        /// <summary>
        /// Each key and value is escaped with Uri.EscapeDataString, with null becoming empty, and
        /// is followed by '&amp;'. For example, ad_tag "a b" becomes "ad_tag=a%20b&amp;". The
        /// closing "_=" pair carries the current UTC tick count, so no extra separator is left and
        /// each built address differs.
        /// </summary>
        private string BuildUrl(IDictionary<string, string> parameters)
        {
            var builder = new StringBuilder();
            builder.Append("https://www.gameads.example/api_ad/index?");

            foreach (var param in parameters)
            {
                builder.Append(Uri.EscapeDataString(param.Key ?? string.Empty));
                builder.Append("=");
                builder.Append(Uri.EscapeDataString(param.Value ?? string.Empty));
                builder.Append("&");
            }

            builder.Append("_=");

            builder.Append(DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture));

            return builder.ToString();
        }

        /// <summary>
        /// Only a navigation to exactly the built address gets a bridge, so the blank page loaded
        /// by Close and any other address pass by. On each matching start a new Exchanger is
        /// registered under the name "external" for the page's script to call.
        /// </summary>
        internal void OnNavigationStarting(WebView sender, WebViewNavigationStartingEventArgs args)
        {
            if (args.Uri.AbsoluteUri != Url)
            {
                return;
            }

            var exchanger = new Exchanger(WebView);
            exchanger.GoogleAdEvent += Exchanger_GoogleAdEvent;
            WebView.AddWebAllowedObject("external", exchanger);
        }

        /// <summary>
        /// Events whose sender is not an Exchanger, or which carry no arguments, are dropped.
        /// AdBreakDone unsubscribes this handler and closes with a default result, and the event is
        /// still forwarded to the game afterwards.
        /// </summary>
        private void Exchanger_GoogleAdEvent(object sender, ExchangeEventArgs e)
        {
            var exchanger = sender as Exchanger;
            if (exchanger == null)
            {
                return;
            }

            if (e.Args == null)
            {
                return;
            }

            if(e.Args.Method == Method.AdBreakDone)
            {
                exchanger.GoogleAdEvent -= Exchanger_GoogleAdEvent;
                Close(new DefaultResult());
            }

            _eventHandler?.Invoke(e.Args);
        }

        /// <summary>
        /// A successful load runs the Behavior callback given to Init. A failed load closes with
        /// error result 8192.
        /// </summary>
        internal void OnNavigationCompleted(WebView sender, WebViewNavigationCompletedEventArgs args)
        {
            if(args.IsSuccess)
            {
                Behavior?.Invoke();
                return;
            }

            Close(ErrorHandler.MakeErrorResult(8192));
        }

        /// <summary>
        /// Unlisted values give an empty string, which is still sent and signed as ad_type.
        /// </summary>
        private string GetAdTypeString(AdType adType)
        {
            switch (adType)
            {
                case AdType.PreRoll:
                    return "preroll";
                case AdType.Start:
                    return "start";
                case AdType.Pause:
                    return "pause";
                case AdType.Next:
                    return "next";
                case AdType.Browse:
                    return "browse";
                case AdType.Reward:
                    return "reward";
                default:
                    return string.Empty;
            }
        }

        internal void Close(DefaultResult result)
        {
            // Navigating to about:blank unloads the ad page before the result is handed back.
            WebView?.Navigate(new Uri(BlankUrl));
            Tcs.TrySetResult(result);
        }
    }
}
